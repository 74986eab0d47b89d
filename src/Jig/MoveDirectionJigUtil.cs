/*
 * Turns one picked point into a move direction and distance perpendicular to a straight MEP curve,
 * returning false if the pick is cancelled.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace WelviVio.Jig.Base.BaseClass.JigBaseClass
{
    /// <summary>
    /// 选择管线移动方向和距离
    /// </summary>
    public class MoveDirectionJigUtil
    {
        /// <summary>
        /// 拾取一点，得到垂直于风管的移动方向和距离，取消拾取时返回false
        /// </summary>
        public static bool GetMepMoveDirAndDis(UIDocument uiDoc, MEPCurve mepCurve, XYZ basePoint, ref XYZ dir, ref double dis)
        {
            XYZ point;
            try
            {
                point = uiDoc.Selection.PickPoint("请指定移动方向和距离");
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                return false;
            }
            XYZ axis = ((mepCurve.Location as LocationCurve).Curve as Line).Direction;
            XYZ vector = point - basePoint;
            // Removing the component along the axis keeps only the perpendicular offset. For
            // example, axis (1,0,0) and vector (3,4,0) give (0,4,0), so dir is (0,1,0) and dis is
            // 4.
            vector = vector - axis * vector.DotProduct(axis);
            dir = vector.Normalize();
            dis = vector.GetLength();
            return true;
        }
    }
}
