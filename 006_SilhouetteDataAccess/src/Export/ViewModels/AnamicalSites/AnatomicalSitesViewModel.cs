/*
 * Holds what the anatomical-sites export shows: the Madcap flag fixed at construction and a Groups
 * list of root site items, which starts empty and is filled by the builder.
 */
using System.Collections.Generic;

namespace Silhouette.DataAccess.Export.ViewModels.AnamicalSites
{
    public class AnatomicalSitesViewModel
    {
        private readonly bool madcap;
        private readonly IList<SiteItem> groups = new List<SiteItem>();

        public AnatomicalSitesViewModel(bool madcap)
        {
            this.madcap = madcap;
        }

        public IList<SiteItem> Groups
        {
            get { return groups; }
        }

        public bool Madcap
        {
            get { return madcap; }
        }
    }
}
