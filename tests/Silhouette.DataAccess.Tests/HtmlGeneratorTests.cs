using System;
using Silhouette.DataAccess.Export;
using Silhouette.DataAccess.Export.ViewModels.AnamicalSites;
using Xunit;

namespace Silhouette.DataAccess.Tests
{
    public class HtmlGeneratorTests
    {
        [Fact]
        public void AnatomicalSitesExportListsTheSiteTreeWithTextEncoded()
        {
            // A four-level tree: group, gross division, handedness, then a region that carries a
            // code.
            var model = new AnatomicalSitesViewModel(madcap: false);
            var group = SiteItem.CreateRoot(Guid.NewGuid(), "Lower limb", "LL");
            var division = group.CreateChild(Guid.NewGuid(), "Foot & ankle", "FA", AnatomyLevel.GrossDivision);
            var side = division.CreateChild(Guid.NewGuid(), "Left", "L", AnatomyLevel.Handedness);
            side.CreateChild(Guid.NewGuid(), "Heel <plantar>", "H", AnatomyLevel.Region, "R12");
            model.Groups.Add(group);

            string html = new HtmlGenerator().GenerateHtml(model, ExportType.AnatomicalSites);

            Assert.Contains("<html>", html);
            Assert.Contains("Lower limb", html);
            Assert.Contains("Foot &amp; ankle", html);
            // A region is written as its code, a space, then its text, and every text is
            // HTML-encoded.
            Assert.Contains("R12 Heel &lt;plantar&gt;", html);
            // A parent is written before its descendants.
            Assert.True(html.IndexOf("Lower limb", StringComparison.Ordinal) < html.IndexOf("Heel", StringComparison.Ordinal));
        }

        [Fact]
        public void MadcapExportLeavesOutThePageWrapper()
        {
            string html = new HtmlGenerator().GenerateHtml(new AnatomicalSitesViewModel(madcap: true), ExportType.AnatomicalSites);

            // The madcap form drops the page wrapper but keeps the heading.
            Assert.DoesNotContain("<html>", html);
            Assert.Contains("<h1>Anatomical sites</h1>", html);
            // A null export type is refused with ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => new HtmlGenerator().GenerateHtml(new object(), null));
        }
    }
}
