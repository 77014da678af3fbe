/*
 * Models the shape of decoded COSEM data as a tree so that progress through a long array can be
 * measured. Each node records its type and parent. A complex-type node owns a fixed array of child
 * slots, sized by the item count its header announced. AddNewChildItem fills the slots left to
 * right and climbs to an ancestor when a node is full. GetChildsInfo reads the top node to report
 * how many structures of an array are present, ClearChildsItems empties the tree, and the two
 * string methods dump the tree for logging.
 */
using System.Text;
using CosemDlmsUtilities.CosemTypes;
using static CosemDlmsUtilities.CosemTypes.CosemDataTypes;

namespace DlmsAPI.Structures 
{ 
    internal class ProgressDataStatistics
    {
        public Types CosemType { get; private set; }
        public ProgressDataStatistics ParentItem { get; private set; }

        public ProgressDataStatistics[] ChildsItems { get; private set; }

        /// <summary>
        /// Only complex types get slots. For any other type numberOfChildrensItems is ignored and
        /// ChildsItems stays null.
        /// </summary>
        public ProgressDataStatistics(Types cosemType, int numberOfChildrensItems, ProgressDataStatistics parentItem)
        {
            CosemType = cosemType;
            ParentItem = parentItem;
            if (IsComplexType(cosemType))
            {
                ChildsItems = new ProgressDataStatistics[numberOfChildrensItems];
            }
        }

        /// <summary>
        /// The new item goes into the first empty slot of parentItem or, when that node is full, of
        /// the nearest ancestor with room. If no node has room, or parentItem is null, the item is
        /// not stored anywhere.
        /// </summary>
        internal static void AddNewChildItem(ProgressDataStatistics parentItem, ProgressDataStatistics newChildrenItem)
        {
            var childItemId = 0;
            var childsList = GetNewChildItemId(parentItem, out childItemId);
            if (childsList != null)
            {
                childsList[childItemId] = newChildrenItem;
            }
        }

        private static ProgressDataStatistics[]? GetNewChildItemId(ProgressDataStatistics? parentItem, out int newChildItemId)
        {
            // Walks from the given node toward the root. A free slot is a null entry, and slots
            // fill in order, so the first null marks the next position; for example, slots [A, B,
            // null] give index 2.
            while (parentItem != null)
            {
                var childItemId = 0;
                var childsItems = parentItem.ChildsItems;
                foreach (ProgressDataStatistics childItem in childsItems)
                {
                    if (childItem == null)
                    {
                        newChildItemId = childItemId;
                        return childsItems;
                    }
                    childItemId++;
                }
                // This node is full, so the next item belongs to an enclosing container.
                parentItem = parentItem.ParentItem;
            }
            newChildItemId = 0;
            return null;
        }

        /// <summary>
        /// Only an ARRAY node yields non-zero counts; a null node or any other type gives 0 of 0.
        /// </summary>
        public static ChildsInfo GetChildsInfo(ProgressDataStatistics? parentItem)
        {
            var childsInfo = new ChildsInfo();
            if (parentItem == null)
            {
                return childsInfo;
            }
            if (parentItem.CosemType != Types.ARRAY)
            {
                return childsInfo;
            }
            var childsItems = parentItem.ChildsItems;
            var totalChildsItem = (childsItems != null) ? childsItems.Length : 0;

            var actualNumberOfChilds = 0;
            if (childsItems != null)
            {
                // Counts structure entries from the start up to the first empty slot, since slots
                // fill in order. A structure is attached, and so counted, before its own contents
                // are decoded. Example: an array of 10 with 3 attached structures gives 3 of 10.
                foreach (ProgressDataStatistics childItem in childsItems)
                {
                    if (childItem == null)
                    {
                        break;
                    }
                    if (childItem.CosemType == Types.STRUCTURE)
                    {
                        actualNumberOfChilds++;
                    }
                }
            }
            childsInfo.TotalNumberOfChilds = totalChildsItem;
            childsInfo.ActualNumberOfChilds = actualNumberOfChilds;
            return childsInfo;
        }

        /// <summary>
        /// Works depth first: each child's subtree is emptied before the child's own slot is set to
        /// null.
        /// </summary>
        public static void ClearChildsItems(ProgressDataStatistics? parentItem)
        {
            if (parentItem == null)
            {
                return;
            }
            if (parentItem.ChildsItems == null)
            {
                return;
            }
            var totalChildsItem = (parentItem.ChildsItems != null) ? parentItem.ChildsItems.Length : 0;
            for (var childItemId = 0; childItemId < totalChildsItem; childItemId++)
            {
                ProgressDataStatistics childsItem = parentItem.ChildsItems[childItemId];
                if (childsItem != null)
                {
                    ClearChildsItems(childsItem);
                    parentItem.ChildsItems[childItemId] = null;
                }
            }
        }

        internal static bool IsComplexType(Types cosemType)
        {
            return !CheckIfCosemTypeIsSimple(cosemType);
        }

        /// <summary>
        /// Serializes the tree in pre-order, each node as its type value then its slot count, both
        /// in hex with at least two digits. Empty slots add nothing. Example: a node of type value
        /// 2 with 3 slots starts with 0203.
        /// </summary>
        internal static string ToHexString(ProgressDataStatistics parentItem) 
        { 
            var hexString = "";
            if (parentItem == null)
            {
                return hexString;
            }
            var totalChildsItem = (parentItem.ChildsItems != null) ? parentItem.ChildsItems.Length : 0;
            hexString += string.Format("{0}{1}", ((int)parentItem.CosemType).ToString("X2"), totalChildsItem.ToString("X2"));
            if (parentItem.ChildsItems == null)
            {
                return hexString;
            }
            foreach (ProgressDataStatistics childItem in parentItem.ChildsItems)
            {
                hexString += ToHexString(childItem);
            }
            return hexString;
        }

        /// <summary>
        /// deepth is incremented before use, so the caller's -1 prints the top node at depth 0 with
        /// no tabs, and each level below gets one more tab. Each line is Type:slotCount, and empty
        /// slots are skipped. Only the depth-0 call appends '#' followed by the count of its
        /// non-empty direct children.
        /// </summary>
        public static string ToString(ProgressDataStatistics parentItem, int deepth)
        {
            var text = new StringBuilder();
            if (parentItem == null)
            {
                return text.ToString();
            }
            deepth++;
            var indentation = (deepth == 0) ? "" : "".PadRight(deepth, '\t');
            var totalChildsItem = (parentItem.ChildsItems != null) ? parentItem.ChildsItems.Length : 0;
            text.AppendLine(indentation + parentItem.CosemType.ToString() + ":" + totalChildsItem.ToString());
            if (parentItem.ChildsItems == null)
            {
                return text.ToString();
            }
            var numberChilds = 0;
            foreach (ProgressDataStatistics childItem in parentItem.ChildsItems)
            {
                if (childItem != null)
                {
                    numberChilds++;
                    text.Append(ToString(childItem, deepth));
                }
            }
            if (deepth == 0)
            {
                text.AppendLine("#" + numberChilds.ToString());
            }
            return text.ToString();
        } 
    }
}
