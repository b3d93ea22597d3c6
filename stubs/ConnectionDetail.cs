// Stand-in for the host's connection settings: the ones that the plug-in reads.
namespace McTools.Xrm.Connection
{
    public class ConnectionDetail
    {
        public bool UseSsl { get; set; }
        public bool UseOnline { get; set; }
        public bool UseOsdp { get; set; }
        public bool UseIfd { get; set; }
        public string OrganizationUrlName { get; set; }
        public string ServerName { get; set; }
        public string ServerPort { get; set; }
        public string Organization { get; set; }
    }
}
