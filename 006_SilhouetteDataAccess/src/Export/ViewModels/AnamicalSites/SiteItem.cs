/*
 * Models one node of an anatomy tree with its id, text, abbreviation, code, level, parent and
 * ordered children. Trees are only built from a Group-level root made by CreateRoot, and children
 * are added through CreateChild, which links the child to its parent and appends it. Leaf queries
 * walk down through Items. Level lookups walk up through Parent to find the nearest node at a
 * given anatomy level, and LeafCode uses these lookups to choose a code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.DataAccess.Domain.RowClasses;

namespace Silhouette.DataAccess.Export.ViewModels.AnamicalSites
{
    public class SiteItem
    {
        private readonly AnatomyLevel level;

        public IList<SiteItem> Items { get; } = new List<SiteItem>();

        private SiteItem(SiteItem parent, Guid id, string text, string abbreviation, AnatomyLevel level, string code)
        {
            Parent = parent;
            Id = id;
            Text = text;
            Abbreviation = abbreviation;
            this.level = level;
            // A null code is stored as empty, so a root, which CreateRoot gives a null code, has
            // Code "".
            Code = code ?? string.Empty;
        }

        public string Code { get; set; }
        public string LeafCode
        {
            get
            {
                if (IsLeaf)
                {
                    return Code;
                }

                // The first level that matches, this node or an ancestor, supplies the code. The
                // Group fallback always reaches the root, so node is not null. Example: a gross
                // division with children under a group finds no region or handedness at or above
                // it, so it returns its own Code.
                SiteItem node = GetLevel(AnatomyLevel.Region, SiteItem.GetLevelMode.AllItems) ??
                    GetLevel(AnatomyLevel.Handedness, SiteItem.GetLevelMode.AllItems) ??
                    GetLevel(AnatomyLevel.GrossDivision, SiteItem.GetLevelMode.AllItems) ??
                    GetLevel(AnatomyLevel.Group, SiteItem.GetLevelMode.AllItems);

                return node.Code;
            }
        }
        public string Abbreviation { get; }
        public Guid Id { get; }
        public bool IsLeaf { get { return !Items.Any(); } }
        /// <summary>
        /// Each read builds a new list: the node itself when it is a leaf, otherwise every leaf
        /// below it, depth first in child order.
        /// </summary>
        public IEnumerable<SiteItem> LeafItems
        {
            get
            {
                List<SiteItem> nodes = new List<SiteItem>();
                AddIfLeaf(nodes);
                return nodes;
            }
        }
        public int Level { get { return (int)level; } }
        public SiteItem Parent { get; }
        public string Text { get; }

        public SiteItem CreateChild(Guid id, string text, string abbreviation, AnatomyLevel level, string code = null)
        {
            SiteItem child = new SiteItem(this, id, text, abbreviation, level, code);
            Items.Add(child);
            return child;
        }

        public SiteItem CreateChild(Anatomy_rowdata anatomy)
        {
            // The row's integer level is cast straight to AnatomyLevel without checking it.
            return CreateChild(anatomy.id, anatomy.text, anatomy.abbreviation, (AnatomyLevel)anatomy.level, anatomy.code);
        }

        public static SiteItem CreateRoot(Guid id, string text, string abbreviation)
        {
            return new SiteItem(null, id, text, abbreviation, AnatomyLevel.Group, null);
        }

        public SiteItem GetLevel(int level)
        {
            return GetLevel((AnatomyLevel)level);
        }

        public SiteItem GetLevel(AnatomyLevel level)
        {
            return GetLevel(level, GetLevelMode.DisplayedItems);
        }

        private void AddIfLeaf(ICollection<SiteItem> nodes)
        {
            if (IsLeaf)
            {
                nodes.Add(this);
                return;
            }

            foreach (SiteItem child in Items)
            {
                child.AddIfLeaf(nodes);
            }
        }

        /// <summary>
        /// Returns this node when its level matches, otherwise the nearest ancestor at that level,
        /// or null. In AllItems mode, or for the first child of its parent, the search is handed to
        /// the parent in DisplayedItems mode; other nodes scan their ancestors in a loop.
        /// </summary>
        private SiteItem GetLevel(AnatomyLevel level, GetLevelMode mode)
        {
            if (this.level == level)
            {
                return this;
            }

            if (Parent == null)
            {
                return null;
            }

            if (mode == GetLevelMode.AllItems || IsFirstItem())
            {
                return Parent.GetLevel(level);
            }

            for (SiteItem node = Parent; node != null; node = node.Parent)
            {
                if (node.level == level)
                {
                    return node;
                }
            }

            return null;
        }

        /// <summary>
        /// A root has no parent and is never counted as first. Otherwise this is a reference
        /// comparison with the parent's first child.
        /// </summary>
        private bool IsFirstItem()
        {
            if (Parent == null)
            {
                return false;
            }
            return this == Parent.Items.FirstOrDefault();
        }

        private enum GetLevelMode
        {
            AllItems,
            DisplayedItems
        }
    }
}
