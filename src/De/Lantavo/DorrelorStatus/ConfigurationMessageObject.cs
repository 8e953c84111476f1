/*
 * Carries the configuration panel state through the MVVM Light messenger. True is sent when the
 * panel opens, and false after it closes and the settings have been saved.
 */
using System;

namespace De.Lantavo.DorrelorStatus
{
    /// <summary>
    /// Object that is sent when the configuration state has changed
    /// </summary>
    public class ConfigurationMessageObject
    {
        public bool IsInConfiguration { get; private set; }

        /// <summary>
        /// Constructor of ConfigurationMessageObject.
        /// </summary>
        /// <param name="isInConfiguration">indicates whether we are in configuration model</param>
        public ConfigurationMessageObject(bool isInConfiguration)
        {
            IsInConfiguration = isInConfiguration;
        }
    }
}
