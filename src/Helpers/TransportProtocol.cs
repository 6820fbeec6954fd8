namespace EasyVideoWin.Helpers
{
    /// <summary>
    /// An entry of the SIP transport list: the key stored in the settings and the text shown.
    /// </summary>
    class TransportProtocol
    {
        public string Key { get; set; }
        public string Label { get; set; }
    }
}
