/*
 * Lets the transition engine morph one string into another. The result's length is interpolated
 * between the two string lengths. Each position then blends the character codes of start and end,
 * using 'a' where a string is too short. A space in the end string is copied unchanged.
 */
using System;

namespace Silhouette.Connect.UI.Transitions
{
    class ManagedType_String : IManagedType
    {
        public System.Type getManagedType()
        {
            return typeof(string);
        }

        public object copy(object o)
        {
            var sStart = (string)o;
            // Returns a separate string instance with the same characters.
            return new string(sStart.ToCharArray());
        }

        public object getIntermediateValue(object start, object end, double dPercentage)
        {
            var sStart = (string)start;
            var sEnd = (string)end;

            var nStartCount = sStart.Length;
            var nEndCount = sEnd.Length;
            // Despite its name, nMin is the interpolated length and can exceed either string's
            // length when the start string is the longer one.
            var nMin = Utility.interpolate(nStartCount, nEndCount, dPercentage);

            var charArray = new char[nMin];

            for (var i = 0; i < nMin; i++)
            {
                // 'a' stands in for any position beyond the end of the start string; the same
                // applies to the end string below.
                var chStart = 'a';

                if (i < nStartCount)
                {
                    chStart = sStart[i];
                }

                var chEnd = 'a';

                if (i < nEndCount)
                {
                    chEnd = sEnd[i];
                }

                char chAns;

                if (chEnd == ' ')
                {
                    //This is put for some effects where the last string become empty
                    chAns = ' ';
                }
                else
                {
                    var hStart = Convert.ToInt32(chStart);
                    var hEnd = Convert.ToInt32(chEnd);
                    // Interpolates the numeric character codes, so the letter changes step by step
                    // through the codes between the start and end characters.
                    var h = Utility.interpolate(hStart, hEnd, dPercentage);
                    chAns = Convert.ToChar(h);
                }

                charArray[i] = chAns;
            }

            return new string(charArray);
        }
    }
}
