/*
 * Plain settable holder for a device's serial, model and revision strings.
 */
namespace Silhouette.Scanner.Star1Cable
{
    public class Star1Details
    {
        public string Serial { get; set; }
        public string Model { get; set; }
        public string Revision { get; set; }
    }
}
