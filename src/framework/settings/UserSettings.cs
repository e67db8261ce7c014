using System;

namespace JalvaTor.Framework.settings
{
    /// <summary>
    /// Пользовательские настройки (хранятся в UserProfile.SettingsString)
    /// </summary>
    [Serializable]
    public class UserSettings
    {
    }
}
