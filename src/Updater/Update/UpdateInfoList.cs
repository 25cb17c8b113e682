using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Maestro.CashRegister.App.Update;

namespace Maestro.CashRegister.App.Updater.Update
{
    /// <summary>
    /// The update server's manifest: an UpdateInfoList element holding one UpdateInfo element per
    /// update, in UpdateInfo's own XML mapping.
    /// </summary>
    [XmlRoot("UpdateInfoList")]
    public class UpdateInfoList
    {
        [XmlElement("UpdateInfo")]
        public List<UpdateInfo> UpdateInfos = new List<UpdateInfo>();

        public static UpdateInfoList Load(string xml)
        {
            using (StringReader reader = new StringReader(xml))
                return (UpdateInfoList)new XmlSerializer(typeof(UpdateInfoList)).Deserialize(reader);
        }

        public List<UpdateInfo> GetUpdateInfoList()
        {
            return UpdateInfos;
        }
    }
}
