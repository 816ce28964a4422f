using System.Globalization;
using UnityEngine;

namespace AlvaNia.Scene
{
    public class SceneInfoGetManager
    {
        /// <summary>
        /// Builds script source for a 1-based table with one single-quoted entry per character; a
        /// quote or backslash in the input is escaped with a backslash.
        /// </summary>
        public string StringToArray(string in_str)
        {
            string retStr = " return {";
            int tmpIndex = 1;
            foreach (char c in in_str)
            {
                retStr += "[" + tmpIndex + "]='" + (c == '\'' || c == '\\' ? "\\" + c : c.ToString()) + "',";
                tmpIndex++;
            }
            retStr += "};";
            return retStr;
        }

        /// <summary>
        /// Each character is followed by a newline, so "ab" becomes "a\nb\n".
        /// </summary>
        public string StringTonString(string in_str)
        {
            string retStr = string.Empty;
            foreach (char c in in_str)
            {
                retStr += c + "\n";
            }
            return retStr;
        }


        public string GetMountLangInfos()
        {
            // "return nil;" is returned when the "MounLans" object is missing.
            string retstr = "return nil;";
            GameObject parentObj = GameObject.Find("MounLans");
            if (parentObj != null)
            {
                int tmpIndex = 1;
                retstr = "return {";
                //写出坐标
                foreach (Transform child in parentObj.transform)
                {
                    Vector3 tmpPos = child.position;
                    // Every direct child must carry MonutLangInfo, otherwise reading its fields
                    // throws.
                    MonutLangInfo info = child.GetComponent<MonutLangInfo>();
                    // Floats are turned into text with the invariant culture, so the decimal
                    // separator is a point whatever the device's locale.
                    retstr += ("[" + tmpIndex + "]={x=" + tmpPos.x.ToString(CultureInfo.InvariantCulture) + ",y=" + tmpPos.y.ToString(CultureInfo.InvariantCulture) + ",z=" + tmpPos.z.ToString(CultureInfo.InvariantCulture) + ",trigger_radius=" + info.trigger_radius.ToString(CultureInfo.InvariantCulture) + ",mount_id=" + info.mount_id + "},");
                    tmpIndex++;
                }
                retstr += "};";
            }
            return retstr;
        }

    }
}
