/*
 * Helpers for aligning neighbouring rectangular ducts: a duct's midpoint, an elbow between the end
 * connectors nearest two points, and ending a sub-transaction at most once.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;

namespace WelviVio.HVAC
{
    /// <summary>
    /// 相邻矩形风管对齐：取点、弯头与子事务
    /// </summary>
    public partial class HYDuctAlignment
    {
        /// <summary>
        /// 风管定位线的中点，用于区分打断后的两段风管
        /// </summary>
        private XYZ GetDuctPoint(Duct duct)
        {
            Curve curve = (duct.Location as LocationCurve).Curve;
            // The midpoint lies strictly inside the duct, so it tells the two halves of a break
            // apart even though they share an end point.
            return (curve.GetEndPoint(0) + curve.GetEndPoint(1)) / 2;
        }

        /// <summary>
        /// 用弯头连接两根风管上分别距指定点最近的连接件
        /// </summary>
        private FamilyInstance CreateKneeFitting(Duct duct1, Duct duct2, XYZ point1, XYZ point2)
        {
            double distance = 0;
            return duct1.Document.Create.NewElbowFitting(GetNearPointConnector(duct1, point1, out distance), GetNearPointConnector(duct2, point2, out distance));
        }

        /// <summary>
        /// 结束子事务：提交或回滚，已结束的子事务不再处理
        /// </summary>
        private void EndSubTransaction(SubTransaction subTrans, bool isCommit)
        {
            // A sub-transaction that was never started, or is already committed or rolled back, is
            // left alone, so calling this twice does nothing the second time.
            if (subTrans.GetStatus() != TransactionStatus.Started)
            {
                return;
            }
            if (isCommit)
            {
                subTrans.Commit();
            }
            else
            {
                subTrans.RollBack();
            }
        }
    }
}
