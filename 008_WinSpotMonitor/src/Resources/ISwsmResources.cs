using System.Collections.Concurrent;

namespace WinSpotMonitor.Resources
{
    /// <summary>
    /// For accessing runtime resources within the app.
    /// This is an alternate system from .resources files used in the compiler.
    /// </summary>
    /// <remarks>
    /// Typically hard coded values like string  literals and default values that
    /// are shown when a value is null should be stored in .resources. However, if the value
    /// does need to be changed for something like branding, the value can be overridden
    /// by a disk based file.
    /// <p/>
    /// "Strings.resx" is for strings used by most users. "" should
    /// be considered the default (US) set of strings and can include any string.
    ///<p/>
    /// Culture associated strings can be in separate .resx files. The culture designation
    /// is made in the file name (between Strings. and .resx) by including the full culture name (eg "zh-TW").
    /// Culture-specific strings only need to include those
    /// that differ from the default set. If a culture-specific string is requested,
    /// but not listed then the system will automatically look in the neutral culture,
    /// and then the invariant culture for that string. If still not found, then the default
    /// value will be returned (assuming the string is in the Strings class and not null).
    ///<p/> 
    /// The invariant culture strings file should always have the same number of strings (and same keys)
    /// as the Strings class. Any time a new entry is added to Strings.resx, it should also
    /// be added to Strings.invariant.resx.
    /// </remarks>
    /// <example>
    /// myString = SwsmResources.GetResource("statusLabel/Error", "Error");
    /// </example>
    public interface ISwsmResources
    {
        /// <summary>
        /// Returns a resource based on a key, or if not present, returns the default value.
        /// </summary>
        /// <param name="resourceKey"></param>
        /// <param name="defaultReturn"></param>
        /// <returns></returns>
        string GetResource(string resourceKey, string defaultReturn);
    }
}
