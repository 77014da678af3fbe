/*
 * Tracks how far a possibly incomplete byte stream of tag-length-value encoded COSEM data has been
 * decoded, building a ProgressDataStatistics tree of its shape without keeping the values. Process
 * can be called again as more bytes arrive. It decodes complete elements from the given position,
 * stops at the first element not fully present, and returns the position to resume from along with
 * the item counts of the top array. The tree head and the innermost open container are kept
 * between calls, so decoding picks up where it stopped. Clear discards both before a new stream.
 */
using CosemDlmsUtilities.CosemTypes;

namespace DlmsAPI.Structures
{
    public sealed class TransferProgress
    {
        /// <summary>
        /// _head is the first complex element decoded, the root of the tree. _lastParentItem is the
        /// container currently receiving items and survives between Process calls.
        /// </summary>
        ProgressDataStatistics? _head;
        ProgressDataStatistics? _lastParentItem = null;

        public void Clear()
        {
            _lastParentItem = null;
            if (_head != null)
            {
                ProgressDataStatistics.ClearChildsItems(_head);
            }
            _head = null;
        }

        public TransferProgressInfo Process(byte[] bytesBuffer, int currentPosition)
        {
            // Decodes one top-level element per pass. A false result means an element is cut
            // short; the position then points at the tag byte of the innermost element that could
            // not be completed, ready for a retry with more data.
            while (currentPosition < bytesBuffer.Length)
            {
                if (!DecodeTagLengthValue(bytesBuffer, ref currentPosition, ref _lastParentItem, ref _head))
                {
                    break;
                }
            }
            // The counts come from the top node only, so they describe progress through the
            // outermost array. A head of any other type reports 0 of 0.
            var childsInfo = ProgressDataStatistics.GetChildsInfo(_head);
            var totalNumberOfItems = childsInfo.TotalNumberOfChilds;
            var actualNumberOfItems = childsInfo.ActualNumberOfChilds;
            return new TransferProgressInfo() { CurrentPosition = currentPosition, ActualNumberOfItems = actualNumberOfItems, TotalNumberOfItems = totalNumberOfItems };
        }

        /// <summary>
        /// Gives the integer percent of announced array items whose structures have begun; for
        /// example, 3 of 8 gives 37. It is 0 before anything is decoded or when the array is empty.
        /// </summary>
        public int GetProgressPercentages()
        {
            var progressPercentages = 0;
            if (_head == null)
            {
                return progressPercentages;
            }
            var childsInfo = ProgressDataStatistics.GetChildsInfo(_head);
            if (childsInfo.TotalNumberOfChilds != 0)
            {
                progressPercentages = (childsInfo.ActualNumberOfChilds * 100) / childsInfo.TotalNumberOfChilds;
            }
            return progressPercentages;
        }

        public override string ToString()
        {
            // -1 makes the root print at depth 0 and adds the child count line at the end.
            return ProgressDataStatistics.ToString(_head, -1);
        }
        
        public string ToHexString()
        {
            return ProgressDataStatistics.ToHexString(_head);
        }

        /// <summary>
        /// Decodes one element and, for containers, all of its items recursively, advancing
        /// actualPosition past what it consumed. On a truncated element it moves actualPosition
        /// back to that element's tag and returns false. Containers already entered stay in the
        /// tree, and parentItem is left pointing at the innermost one. The next call then attaches
        /// further items there or, once that container is full, to an ancestor.
        /// </summary>
        internal bool DecodeTagLengthValue(byte[] buffer, ref int actualPosition, ref ProgressDataStatistics parentItem, ref ProgressDataStatistics head)
        {
            if (actualPosition >= buffer.Length)
            {
                return false;
            }
            var cosemType = (CosemDataTypes.Types)buffer[actualPosition++];            // Type Id field 
            switch (cosemType)
            {
                case CosemDataTypes.Types.ARRAY:
                case CosemDataTypes.Types.STRUCTURE:
                case CosemDataTypes.Types.COMPACT_ARRAY:
                    {
                        var positionTemp = actualPosition;
                        // The item count is read through a temporary position, so nothing is
                        // consumed when the length field itself is incomplete. Backing up one byte
                        // returns to the type tag.
                        var numberOfItems = CosemDataTypesConverter.GetCosemComplexTypeSizeSafeVersion(buffer, ref positionTemp);  // Cosem Complex Type Length Field
                        if ((numberOfItems == null) || (positionTemp > buffer.Length))
                        {
                            actualPosition -= 1;
                            return false;
                        }
                        actualPosition = positionTemp;
                        var newChildrenItem = new ProgressDataStatistics(cosemType, (int)numberOfItems, parentItem);
                        // Only the first container becomes the head. A simple value at top level
                        // has no parent and is not recorded.
                        if (head == null)
                        {
                            head = newChildrenItem;
                        }
                        // The container is attached before its items are decoded, so a structure
                        // inside an array counts toward progress as soon as its header is read.
                        ProgressDataStatistics.AddNewChildItem(parentItem, newChildrenItem);
                        ProgressDataStatistics? backupParentItem;
                        // parentItem is switched to this container for each item and restored
                        // afterwards. On failure it is not restored, which leaves the open
                        // container in place for the next Process call.
                        for (var numberOfItemsToDecode = 0; numberOfItemsToDecode < numberOfItems; numberOfItemsToDecode++)
                        {
                            backupParentItem = parentItem;
                            parentItem = newChildrenItem;
                            if (!this.DecodeTagLengthValue(buffer, ref actualPosition, ref parentItem, ref head))
                            {
                                return false;
                            }
                            parentItem = backupParentItem;
                        }
                    }
                    break;
                case CosemDataTypes.Types.BIT_STRING:
                case CosemDataTypes.Types.OCTET_STRING:
                case CosemDataTypes.Types.VISIBLE_STRING:
                case CosemDataTypes.Types.UTF8_STRING:
                    {
                        var positionTemp = actualPosition;
                        int? numberOfItems = CosemDataTypesConverter.GetCosemComplexTypeSizeSafeVersion(buffer, ref positionTemp);  // Cosem Complex Type Length Field
                        if (numberOfItems == null)
                        {
                            actualPosition -= 1;
                            return false;
                        }
                        // Bit-string lengths are in bits and are rounded up to whole bytes. For 13
                        // bits, 13 / 8 is 1 with remainder 5, so 2 bytes.
                        if (cosemType == CosemDataTypes.Types.BIT_STRING)
                        {
                            int bitSize = (int)numberOfItems % 8;
                            numberOfItems /= 8;
                            if (bitSize != 0)
                            {
                                numberOfItems++;
                            }
                        }
                        // The whole string body must be in the buffer, otherwise none of it is
                        // consumed. The byte length is also passed to the new node as its item
                        // count.
                        if (positionTemp + numberOfItems > buffer.Length)
                        {
                            actualPosition -= 1;
                            return false;
                        }
                        actualPosition = positionTemp + (int)numberOfItems;
                        ProgressDataStatistics.AddNewChildItem(parentItem, new ProgressDataStatistics(cosemType, (int)numberOfItems, parentItem));
                    }
                    break;
                default:
                    // Simple types have a fixed size looked up from the tag. If the lookup throws,
                    // the exception is swallowed and the method still returns true with only the
                    // tag byte consumed.
                    try
                    {
                        byte numberOfItems = CosemDataTypes.GetCosemSimpleTypeSize(cosemType);
                        if (actualPosition + numberOfItems > buffer.Length)
                        {
                            actualPosition -= 1;
                            return false;
                        }
                        actualPosition += numberOfItems;
                        ProgressDataStatistics.AddNewChildItem(parentItem, new ProgressDataStatistics(cosemType, numberOfItems, parentItem));
                    }
                    catch
                    {
                    }
                    break;
            }
            return true;
        }
    } // class
}
