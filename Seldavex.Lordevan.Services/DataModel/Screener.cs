using Prism.Mvvm;

namespace Seldavex.Lordevan.DataModel
{
    /// <summary>
    /// A person who runs tests on the device; Id is the name shown there and Password the login.
    /// </summary>
    public class Screener : BindableBase
    {
        private string id;
        private string code;
        private string password;
        private bool isActive;

        public string Id
        {
            get => id;
            set => SetProperty(ref id, value);
        }

        public string Code
        {
            get => code;
            set => SetProperty(ref code, value);
        }

        public string Password
        {
            get => password;
            set => SetProperty(ref password, value);
        }

        public bool IsActive
        {
            get => isActive;
            set => SetProperty(ref isActive, value);
        }

        public int MaxNameLength => 20;

        public int MaxPasswordLength => 10;
    }
}
