using System;
using OneNoteGardeBex.Logging;
using OneNoteGardeBex.UI;

namespace OneNoteGardeBex.OneNote
{
    public static class ProviderFactory
    {
        /// <summary>A new provider, or null after logging and telling the user when none can be made.</summary>
        public static OneNoteProvider GetProvider()
        {
            try
            {
                return new OneNoteProvider();
            }
            catch (Exception ex)
            {
                Logger.Error("Cannot create the OneNote provider", ex);
                Msg.Error(Strings.ProviderError);
                return null;
            }
        }
    }
}
