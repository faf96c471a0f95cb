/*
 * Deserializes XML bytes into TestData with one shared serializer, and returns the result only
 * when its protocol uses a click stimulus; otherwise it returns null.
 */
using System.IO;
using System.Xml.Serialization;
using Tortuga.Shared.Enums;
using Tortuga.Shared.Models;

namespace Seldavex.MB11.Parsers
{
  public static class AbrDataParser
  {
    /// <summary>
    /// Built once and reused for every call.
    /// </summary>
    static readonly XmlSerializer serializer = new XmlSerializer(typeof(TestData));

    public static TestData ExtractTestData(this byte[] bytes)
    {
      TestData testdata = null;

      using (Stream stm = new MemoryStream(bytes))
      {
        // Malformed XML makes Deserialize throw, and that exception reaches the caller.
        testdata = (TestData)serializer.Deserialize(stm);
      }

      // only supporting click stim for now
      if (testdata == null || testdata.Protocol.StimulusType != StimulusType.Click)
        return null;

      return testdata;
    }

  }
}
