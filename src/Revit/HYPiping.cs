/*
 * Wraps a straight MEP curve with geometry and connector queries: projecting points onto its
 * centre line, testing parallelism, breaking it, and choosing end connectors. The constructor
 * fixes StartConnector once, as the end connector nearest a given point or nearest the curve's
 * start. GetHeightOrDiameter reads that connector's shape to decide which size to return.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using WelviVio.Revit.HYOutDataClass;

namespace WelviVio.Revit
{
    /// <summary>
    /// 管线（风管）操作封装
    /// </summary>
    public class HYPiping<T> where T : MEPCurve
    {
        /// <summary>
        /// 构造，起始连接件取定位线起点处的连接件
        /// </summary>
        public HYPiping(T piping) : this(piping, null) { }

        /// <summary>
        /// 构造，起始连接件取离拾取点最近的端部连接件
        /// </summary>
        public HYPiping(T piping, XYZ point)
        {
            Piping = piping;
            // With no point the reference is the curve's first end, so StartConnector is the
            // connector sitting there.
            XYZ reference = point ?? GetLocationCurve().GetEndPoint(0);
            StartConnector = new HYPipeConnector(GetEndConnectors(piping).OrderBy(c => c.Origin.DistanceTo(reference)).First());
        }

        /// <summary>
        /// 管线
        /// </summary>
        public T Piping { get; }

        /// <summary>
        /// 起始连接件
        /// </summary>
        public HYPipeConnector StartConnector { get; }

        /// <summary>
        /// 管线定位线
        /// </summary>
        public Curve GetLocationCurve() => (Piping.Location as LocationCurve).Curve;

        /// <summary>
        /// 点在中心线上的投影，默认限制在管线两端之间
        /// </summary>
        public XYZ GetProject(XYZ point, bool isUnbound = false)
        {
            Line line = GetLocationCurve() as Line;
            // t is the signed distance of the projection from line.Origin, measured along
            // Direction.
            double t = (point - line.Origin).DotProduct(line.Direction);
            if (!isUnbound)
            {
                // Clamping keeps the result on the segment. On a 10 ft line, a point projecting to
                // t=-3 gives the first end, and one projecting to t=12 gives the second.
                t = System.Math.Max(0, System.Math.Min(line.Length, t));
            }
            return line.Origin + line.Direction * t;
        }

        /// <summary>
        /// 点在中心线所在无限长直线上的投影
        /// </summary>
        public XYZ GetLineProject(XYZ point) => GetProject(point, true);

        /// <summary>
        /// 两管线中心线是否平行
        /// </summary>
        public bool IsParallel(MEPCurve other) => (GetLocationCurve() as Line).Direction.CrossProduct(((other.Location as LocationCurve).Curve as Line).Direction).GetLength() < 1e-9;

        /// <summary>
        /// 在指定点打断管线，返回原管线和新管线
        /// </summary>
        public List<T> Separate(XYZ point) => new List<T> { Piping, Piping.Document.GetElement(MechanicalUtils.BreakCurve(Piping.Document, Piping.Id, point)) as T };

        /// <summary>
        /// 矩形管取高度，圆管取直径
        /// </summary>
        public double GetHeightOrDiameter() => StartConnector.Connector.Shape == ConnectorProfileType.Round ? Piping.Diameter : Piping.Height;

        /// <summary>
        /// 两管线相对的一对端部连接件：本管线的在前，另一管线的在后
        /// </summary>
        public IList<Connector> GetAppropriateConnector(MEPCurve other)
        {
            // Tries every pair of end connectors (2×2 for two ducts) and takes the closest pair;
            // ties keep the first pair in loop order.
            return (from mine in GetEndConnectors(Piping)
                    from theirs in GetEndConnectors(other)
                    orderby mine.Origin.DistanceTo(theirs.Origin)
                    select new List<Connector> { mine, theirs }).First();
        }

        /// <summary>
        /// 中心线上离指定点较远的端点
        /// </summary>
        public XYZ GetDistancePoint(XYZ point)
        {
            XYZ start = GetLocationCurve().GetEndPoint(0);
            XYZ end = GetLocationCurve().GetEndPoint(1);
            // When the point is equally far from both ends, the start is returned.
            return start.DistanceTo(point) >= end.DistanceTo(point) ? start : end;
        }

        /// <summary>
        /// 管线端部连接件
        /// </summary>
        private static IEnumerable<Connector> GetEndConnectors(MEPCurve mepCurve) => mepCurve.ConnectorManager.Connectors.Cast<Connector>().Where(c => c.ConnectorType == ConnectorType.End);
    }
}
