// Stand-in for the maker's SoltaLin.NetFrameWork.Common library (not available here): the text-to-number
// extension the recharge export calls.
namespace SoltaLin.NetFrameWork.Common.Extension
{
    public static class StringConvertExtension
    {
        /// <summary>The number the text holds, 0 when it holds none.</summary>
        public static int Toint(this string value) => int.TryParse(value, out var number) ? number : 0;
    }
}
