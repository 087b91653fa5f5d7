/*
 * Holds command-line switch descriptions and results. SwitchFormSpec stores a switch's id, kind,
 * multi flag, length bounds and post-character set, and its shorter constructors chain down to the
 * full one with defaults. SwitchResult starts with ThereIs false and an empty ArrayList of post
 * strings that grows one string per call.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace WinRT.EltaTix.SevenZip.CommandLineParser
{
    [global::Windows.Foundation.Metadata.MarshalingBehaviorAttribute(global::Windows.Foundation.Metadata.MarshalingType.Agile)]
    [global::Windows.Foundation.Metadata.ThreadingAttribute(global::Windows.Foundation.Metadata.ThreadingModel.Both)]
    [global::Windows.Foundation.Metadata.VersionAttribute(65540)]
    [global::Windows.Foundation.Metadata.ActivatableAttribute(typeof(ISwitchFormFactory), 65540)]
    internal sealed partial class SwitchFormSpec : ISwitchFormClass
    {
        public SwitchFormSpec(
            [In]string idString,
            [In]SwitchKind type,
            [In]bool multi,
            [In]int minLen,
            [In]int maxLen,
            [In]string postCharSet)
        {
	    IDString = idString;
	    Type = type;
	    Multi = multi;
	    MinLen = minLen;
	    MaxLen = maxLen;
	    PostCharSet = postCharSet;
        }
        /// <summary>
        /// Chains with maxLen 0 and an empty postCharSet. For example, ("x", kind, false, 1) stores
        /// MinLen 1, MaxLen 0.
        /// </summary>
        public SwitchFormSpec(
            [In]string idString,
            [In]SwitchKind type,
            [In]bool multi,
            [In]int minLen):
	    this(idString, type, multi, minLen, 0, "")
        {
        }
        /// <summary>
        /// Chains through the four-argument form, so minLen and maxLen both become 0.
        /// </summary>
        public SwitchFormSpec(
            [In]string idString,
            [In]SwitchKind type,
            [In]bool multi):
	    this(idString, type, multi, 0)
        {
        }
    }

    [global::Windows.Foundation.Metadata.MarshalingBehaviorAttribute(global::Windows.Foundation.Metadata.MarshalingType.Agile)]
    [global::Windows.Foundation.Metadata.ThreadingAttribute(global::Windows.Foundation.Metadata.ThreadingModel.Both)]
    [global::Windows.Foundation.Metadata.VersionAttribute(65540)]
    [global::Windows.Foundation.Metadata.ActivatableAttribute(65540)]
    internal sealed partial class SwitchResult : ISwitchResultClass
    {
        private ArrayList PostStrings;
        public SwitchResult()
        {
            PostStrings = new ArrayList();
            ThereIs = false;
        }

        public int AddPostStrings(string post)
        {
            // ArrayList.Add returns the zero-based index of the new element, so the first call
            // returns 0 and the second returns 1. A null string is stored like any other.
            return PostStrings.Add(post);
        }
    }

    class CommandSubCharsSet
    {
        public string Chars = "";
        public bool EmptyAllowed;
    }
}
