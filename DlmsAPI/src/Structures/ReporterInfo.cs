/*
 * Holds structure counts and a result byte. GetPercentage gives whole percent done, 0 when the
 * total is 0; for example, 7 of 9 gives 77.
 */
namespace DlmsAPI.Structures 
{ 
    public class ReporterInfo
    {
        public int TotalStructures;
        public int ActualStructures;
        public byte GetDataResult;

        public int GetPercentage()
        {
            var percentage = 0;
            if (TotalStructures != 0)
            {
                percentage = (ActualStructures * 100) / TotalStructures;
            }
            return percentage;
        }
    }
}
