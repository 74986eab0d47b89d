/*
 * Duct helpers: the centre-line direction pointing away from a given point, and a new duct the
 * size of an existing one between two points. The new duct is made by copying the existing one in
 * place and resetting its line.
 */
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;

namespace WelviVio.Revit
{
    /// <summary>
    /// Revit 通用工具
    /// </summary>
    public class HYRevitTools
    {
        /// <summary>
        /// 风管定位线方向：从离点较近的端点指向另一端
        /// </summary>
        public static XYZ getLocationCurveDirectionfarAwayfromXYZ(Duct duct, XYZ point)
        {
            Curve curve = (duct.Location as LocationCurve).Curve;
            XYZ start = curve.GetEndPoint(0);
            XYZ end = curve.GetEndPoint(1);
            // A point equally far from both ends counts as nearer the start, so the result then
            // points from start to end.
            return start.DistanceTo(point) <= end.DistanceTo(point) ? (end - start).Normalize() : (start - end).Normalize();
        }

        /// <summary>
        /// 按已有风管的类型和尺寸在两点间新建风管
        /// </summary>
        public static Duct NewDuct(Duct duct, XYZ start, XYZ end)
        {
            Document doc = duct.Document;
            Duct newDuct = doc.GetElement(ElementTransformUtils.CopyElement(doc, duct.Id, XYZ.Zero).First()) as Duct;
            (newDuct.Location as LocationCurve).Curve = Line.CreateBound(start, end);
            return newDuct;
        }
    }
}
