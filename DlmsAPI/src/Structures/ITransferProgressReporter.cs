/*
 * Extends IProgressReporter with a percentage notification that also flags block transfers.
 */
using ElneLio;

namespace DlmsAPI.Structures
{
    public interface ITransferProgressReporter : IProgressReporter
    {
        void Notify(int percentage, bool isBlockTransfer);
    }
}
