/*
 * Declares two nested enums: the FPCA_Type variants and the FPCA_LowHigh choice.
 */
namespace Velnelor
{
    public class Common_Values
    {
        public enum FPCA_Type
        {
            FPCA2, FPCA3, FPCA4, FPCA6
        }

        public enum FPCA_LowHigh
        {
            Low, High
        }
    }
}
