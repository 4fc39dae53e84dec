/*
 * Builds the anatomical-sites view model by reading anatomy rows one level at a time and nesting
 * them into SiteItem trees. Build takes the group rows that have an empty parent id and makes each
 * one a root. It then goes down through gross division, handedness and region, querying the
 * children of each node by that node's id and the next level. When a level has no rows under a
 * node, that level is skipped and the next one is queried under the same node, so a branch can
 * have fewer than four levels. Each node costs one query per level tried.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.RowClasses;

namespace Silhouette.DataAccess.Export.ViewModels.AnamicalSites
{
    public sealed class AnatomicalSitesViewModelBuilder : IViewModelBuilder
    {
        public object Build(bool madcap)
        {
            AnatomicalSitesViewModel vm = new AnatomicalSitesViewModel(madcap);

            // Groups are the top-level rows, so they are looked up with Guid.Empty as their parent
            // id.
            List<Anatomy_rowdata> groups = Anatomy.GetByParentAndLevel(Guid.Empty, (int)AnatomyLevel.Group);
            foreach (Anatomy_rowdata group in groups)
            {
                SiteItem groupViewModel = SiteItem.CreateRoot(group.id, group.text, group.abbreviation);
                vm.Groups.Add(groupViewModel);
                BuildGrossDivision(groupViewModel);
            }

            return vm;
        }

        private static void BuildGrossDivision(SiteItem parentViewModel)
        {
            List<Anatomy_rowdata> grossDivisions = Anatomy.GetByParentAndLevel(parentViewModel.Id, (int)AnatomyLevel.GrossDivision);
            // The rows found here decide whether a gross division level exists under this group.
            if (grossDivisions.Any())
            {
                foreach (Anatomy_rowdata grossDivision in grossDivisions)
                {
                    SiteItem grossDivisionViewModel = parentViewModel.CreateChild(grossDivision);
                    BuildHandedness(grossDivisionViewModel);
                }
            }
            else
            {
                // With no gross divisions, handedness rows are looked up directly under the group,
                // so they attach one level higher.
                BuildHandedness(parentViewModel); //Skip missing gross division
            }
        }

        private static void BuildHandedness(SiteItem parentViewModel)
        {
            List<Anatomy_rowdata> handednesses = Anatomy.GetByParentAndLevel(parentViewModel.Id, (int)AnatomyLevel.Handedness);
            if (handednesses.Any())
            {
                foreach (Anatomy_rowdata handedness in handednesses)
                {
                    SiteItem handednessViewModel = parentViewModel.CreateChild(handedness);
                    BuildRegions(handednessViewModel);
                }
            }
            else
            {
                // With no handedness rows, regions are looked up under the gross division, or
                // under the group when that level was skipped too.
                BuildRegions(parentViewModel); //Skip missing handedness
            }
        }

        private static void BuildRegions(SiteItem parentViewModel)
        {
            // Region is the last level queried; when there are no regions, the parent stays a
            // leaf.
            List<Anatomy_rowdata> regions = Anatomy.GetByParentAndLevel(parentViewModel.Id, (int)AnatomyLevel.Region);
            foreach (Anatomy_rowdata region in regions)
            {
                parentViewModel.CreateChild(region);
            }
        }
    }
}
