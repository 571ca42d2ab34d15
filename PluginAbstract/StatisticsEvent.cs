namespace PluginAbstract
{
    /// <summary>
    /// One button press or release a detector reports for the usage statistics.
    /// </summary>
    public class StatisticsEvent
    {
        public StatisticsEvent(string genericName, int timeStamp, string hardwareId, int hid, int page, bool isPress)
        {
            GenericName = genericName;
            TimeStamp = timeStamp;
            HID = hid;
            Page = page;
            IsPress = isPress;
        }

        public string GenericName { get; }
        public int TimeStamp { get; }
        public int HID { get; }
        public int Page { get; }
        public bool IsPress { get; }
    }
}
