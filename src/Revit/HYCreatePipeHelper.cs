/*
 * Checks whether a point's projection onto a bound line falls between its ends, ends included.
 */
using Autodesk.Revit.DB;

namespace WelviVio.Revit
{
    /// <summary>
    /// 管道创建辅助
    /// </summary>
    public class HYCreatePipeHelper
    {
        /// <summary>
        /// 判断点在直线上的投影是否落在直线的两端点之间
        /// </summary>
        public bool judgePointIsAnotherLine(Line line, XYZ point)
        {
            double t = (point - line.GetEndPoint(0)).DotProduct(line.Direction);
            return t >= 0 && t <= line.Length;
        }
    }
}
