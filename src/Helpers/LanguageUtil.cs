using System;
using System.Resources;

namespace EasyVideoWin.Helpers
{
    /// <summary>
    /// The texts shown to the user, in the language Utils.GetLanguage() names. Each language is a
    /// .resx under Resources/Languages named after its LanguageType.
    /// </summary>
    class LanguageUtil
    {
        private static readonly LanguageUtil _instance = new LanguageUtil();
        private readonly ResourceManager _resourceManager;

        /// <summary>
        /// Nothing changes the language while the program runs, so this is not raised yet.
        /// </summary>
        public event EventHandler<LanguageType> LanguageChanged;

        private LanguageUtil()
        {
            CurrentLanguage = (LanguageType)Enum.Parse(typeof(LanguageType), Utils.GetLanguage());
            _resourceManager = new ResourceManager("EasyVideoWin.Resources.Languages." + CurrentLanguage, typeof(LanguageUtil).Assembly);
        }

        public static LanguageUtil Instance
        {
            get { return _instance; }
        }

        public LanguageType CurrentLanguage { get; }

        public string GetValueByKey(string key)
        {
            return _resourceManager.GetString(key);
        }
    }
}
