using System.Text;

namespace Seldavex.Lordevan.Services.Gdt
{
    /// <summary>
    /// The GDT file the program was started with (-gdt=file), by which a practice system hands a
    /// patient over. Each line holds a 3-digit length, a 4-digit field id and the content.
    /// </summary>
    public static class GdtService
    {
        private const string RecordTypeField = "8000";
        private const string PatientIdField = "3000";

        public static GdtInformationType InformationType { get; private set; }

        public static string PatientId { get; private set; }

        public static void LoadInformation(string file)
        {
            Reset();
            foreach (var line in System.IO.File.ReadAllLines(file, Encoding.GetEncoding("ISO-8859-1")))
            {
                if (line.Length < 7)
                {
                    continue;
                }

                var content = line.Substring(7);
                switch (line.Substring(3, 4))
                {
                    case RecordTypeField:
                        InformationType = content.Trim() == "6302" ? GdtInformationType.S6302 : GdtInformationType.None;
                        break;
                    case PatientIdField:
                        PatientId = content.Trim();
                        break;
                }
            }
        }

        public static void Reset()
        {
            InformationType = GdtInformationType.None;
            PatientId = null;
        }
    }
}
