namespace XmlManagedMsg
{
    /// <summary>
    /// Root element tags XMLDecoder.getTagType recognises. A root it does not know yields 0.
    /// </summary>
    public static class TagTypes
    {
        public const int Endeavour_Notification_LiveFeedsList = 1;
    }
}
