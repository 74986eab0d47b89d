/*
 * Aligns two adjacent rectangular ducts. Each duct is split at a picked point, one split piece is
 * raised or lowered by the offset plus the duct height, and the gap is joined either with elbows
 * or with a sloped connecting duct at the given angle. NewPipePIANYI does all of this inside one
 * sub-transaction. It reads the move direction from a jig unless centre alignment is chosen,
 * separates both ducts, moves a piece, connects the pieces and hands the base duct's side air
 * vents to the resulting ducts. ConnectMepEblowFittingForAngle builds an angled link from a copy
 * of the first duct and two elbow fittings, using GetNearPointConnector to choose which connectors
 * to join. getDirectionK gives a normal of a curve within the curve's vertical plane, turned up or
 * down.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using WelviVio.HVAC.DuctSideAirVent;
using WelviVio.Revit;
using WelviVio.Controls;
using System.Linq;
using WelviVio.Revit.HYOutDataClass;
using WelviVio.Jig.Base.BaseClass.JigBaseClass;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Structure;

namespace WelviVio.HVAC
{
    /// <summary>
    /// 相邻矩形风管对齐
    /// </summary>
    public partial class HYDuctAlignment
    {
        #region 相邻矩形风管对齐

        /// <summary>
        /// 相邻矩形风管对齐
        /// </summary>
        /// <param name="pipe">基准风管</param>
        /// <param name="xyz1">基准风管连接位置点</param>
        /// <param name="pipe2">待对齐风管</param>
        /// <param name="xyz2">待对齐风管连接位置点</param>
        /// <param name="distance">偏移距离</param>
        /// <param name="angle">对齐方式下的鸭蛋角度</param>
        /// <param name="model">顶底齐|中心齐</param>
        public void NewPipePIANYI(Duct pipe, XYZ xyz1, Duct pipe2, XYZ xyz2, double distance, double angle, String model)
        {
            Document doc = pipe.Document;
            //设置偏移点的方向
            XYZ point = XYZ.Zero;
            //设置相邻矩形风管的移动距离
            SubTransaction subTrans;
            // For every mode except centre alignment, the direction vector and the distance come
            // from the user's jig pick at the midpoint of the two connection points. The distance
            // argument passed in is then replaced.
            if (model != "中心齐")
            {
                double xiajutemp = 0;
                //选择点
                XYZ centerpoint = (xyz1 + xyz2) / 2;
                // A cancelled pick returns before any sub-transaction is created, so nothing in
                // the model changes.
                if (!MoveDirectionJigUtil.GetMepMoveDirAndDis(new UIDocument(pipe.Document), pipe, centerpoint, ref point, ref xiajutemp))
                {
                    MessageBox.Show("相邻矩风管对齐操作已取消", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                else
                {
                    distance = xiajutemp;
                }

            }
            // Everything from here runs in one sub-transaction. The catch block ends it with false
            // after showing the error message.
            subTrans = new SubTransaction(doc);
            //人为制造偏移方向
            try
            {
                subTrans.Start();
                //记录当前状态下基准风管的的风口信息
                List<SideAirVentData> basicductsideairventdatas = ModifySideAirVentManager.GetOneDuctSideAirVents(pipe);
                // When both arguments are the same duct, nothing is split or moved.
                if (pipe.Id != pipe2.Id)
                {
                    //得到互相对齐的风管
                    HYPiping<Duct> py1 = new HYPiping<Duct>(pipe, xyz1);
                    HYPiping<Duct> py2 = new HYPiping<Duct>(pipe2, xyz2);
                    //根据管道截面轮廓和周围的点筛选出相对应的连接件 //指示风管方向（如果是切除矩形之后的风管。默认再返回一个对应方向的角度）
                    //指示风管方向点到曲线最近距离点
                    XYZ closetpoint1 = py1.GetProject(xyz1);
                    XYZ closetpoint2 = py2.GetProject(xyz2);
                    XYZ tempXYZ = new XYZ(100, 100, 100);
                    py1.GetProject(tempXYZ, true);
                    XYZ basisX = py1.StartConnector.Connector.CoordinateSystem.BasisX.Normalize();
                    XYZ testPoint = py1.StartConnector.Connector.Origin + basisX * 10;
                    if (!new HYCreatePipeHelper().judgePointIsAnotherLine(py1.GetLocationCurve() as Line, testPoint))
                    {
                        basisX = -1 * basisX.Normalize();
                    }
                        
                    //风管主方向
                    XYZ zhuzfxiang = null;
                    // For parallel ducts in top/bottom mode, the jig direction is used whatever
                    // the sign of distance. In centre mode, the sign of distance chooses +Z or -Z.
                    // Non-parallel ducts support only centre mode.
                    if (py1.IsParallel(py2.Piping))
                    {
                        if (model == "顶底齐")
                        {

                            if (distance > 0)
                            {
                                zhuzfxiang = point;
                            }
                            else
                            {
                                zhuzfxiang = point;
                            }
                        }
                        if (model == "中心齐")
                        {

                            if (distance > 0)
                            {
                                zhuzfxiang = XYZ.BasisZ;
                            }
                            else
                            {
                                zhuzfxiang = -XYZ.BasisZ;
                            }
                        }
                    }
                    else
                    {
                        if (model == "中心齐")
                        {
                            if (distance > 0)
                            {
                                zhuzfxiang = XYZ.BasisZ;
                            }
                            else
                            {
                                zhuzfxiang = -XYZ.BasisZ;
                            }
                        }
                        else
                        {
                            // Returning here still goes through the finally block, which calls
                            // EndSubTransaction with true.
                            HYMessageBox.Show("矩形风管不平行，同水平面仅能根据鸭蛋方式居中对齐");
                            return;
                        }
                    }

                    //使用tempXYZ确定方向，如果是第一个风管，连接点就是tempxyz,如果是第二个风管连接点也是对应这个tempXYZ
                    List<Duct> allpipe = py1.Separate(closetpoint1);
                    doc.Regenerate();
                    List<Duct> allpipe2 = py2.Separate(closetpoint2);
                    doc.Regenerate();
                    Duct allpipe00 = null;
                    Duct allpipe01 = null;
                    Duct thepipe0 = null;
                    Duct thepipe1 = null;


                    // allpipe00 is the base piece whose GetDuctPoint has the larger sum of
                    // distances to both split points, so it is the far piece that stays put.
                    // allpipe01 is the near piece that gets moved.
                    if ((GetDuctPoint(allpipe.ElementAt(0)).DistanceTo(closetpoint1) + GetDuctPoint(allpipe.ElementAt(0)).DistanceTo(closetpoint2)) > (GetDuctPoint(allpipe.ElementAt(1)).DistanceTo(closetpoint1) + GetDuctPoint(allpipe.ElementAt(1)).DistanceTo(closetpoint2)))
                    {
                        allpipe00 = allpipe.ElementAt(0);
                        allpipe01 = allpipe.ElementAt(1);
                    }
                    else
                    {
                        allpipe00 = allpipe.ElementAt(1);
                        allpipe01 = allpipe.ElementAt(0);
                    }
                    // The same far/near test is applied to the second duct's pieces, giving
                    // thepipe0 (far) and thepipe1 (near).
                    if (GetDuctPoint(allpipe2.ElementAt(0)).DistanceTo(closetpoint2) + GetDuctPoint(allpipe2.ElementAt(0)).DistanceTo(closetpoint1) > GetDuctPoint(allpipe2.ElementAt(1)).DistanceTo(closetpoint2) + GetDuctPoint(allpipe2.ElementAt(1)).DistanceTo(closetpoint1))
                    {
                        thepipe0 = allpipe2.ElementAt(0);
                        thepipe1 = allpipe2.ElementAt(1);
                    }
                    else
                    {
                        thepipe0 = allpipe2.ElementAt(1);
                        thepipe1 = allpipe2.ElementAt(0);
                    }

                    HYPiping<Duct> hyp = new HYPiping<Duct>(thepipe0);
                    // The move length is the absolute offset plus the height (or diameter) of the
                    // second duct's far piece. For example, distance -0.5 with a height of 1.0
                    // gives 1.5.
                    distance = Math.Abs(distance) + hyp.GetHeightOrDiameter();

                    doc.Regenerate();


                    // Only allpipe01 is moved, along zhuzfxiang by that length. thepipe0 and
                    // thepipe1 keep their positions.
                    ElementTransformUtils.MoveElement(doc, allpipe01.Id, zhuzfxiang * Math.Abs(distance));

                    doc.Regenerate();

                    Duct newpipe0 = null;
                    Duct newpipe1 = null;
                    XYZ endp0 = null;
                    XYZ endp1 = null;
                    // An exact right angle is handled by elbow pairs. Any other angle gets a
                    // sloped duct and four knee fittings.
                    if (angle == (Math.PI / 2))
                    {
                        // A joint that fails is thrown to the catch, which tells the user and rolls back.
                        if (!ConnectMepEblowFittingForAngle(new List<MEPCurve> { allpipe00, allpipe01 }, angle, doc) || !ConnectMepEblowFittingForAngle(new List<MEPCurve> { thepipe0, thepipe1 }, angle, doc))
                        {
                            throw new Exception("风管弯头连接失败");
                        }
                    }
                    else
                    {
                        //得到对应的带有角度的延长点
                        endp0 = closetpoint1 + zhuzfxiang * Math.Abs(distance) + Math.Abs(distance) / (Math.Tan(angle)) * ((HYRevitTools.getLocationCurveDirectionfarAwayfromXYZ(allpipe01, closetpoint1)).Normalize());
                        endp1 = closetpoint2 + zhuzfxiang * Math.Abs(distance) + Math.Abs(distance) / (Math.Tan(angle)) * ((HYRevitTools.getLocationCurveDirectionfarAwayfromXYZ(thepipe1, closetpoint2)).Normalize());
                        //重新生成一根管道,生成的第一根管道叫做newpipe0
                        newpipe0 = HYRevitTools.NewDuct(allpipe00, closetpoint1, endp0);
                        doc.Regenerate();
                        //生成的第二根管道叫做newpipe1
                        newpipe1 = HYRevitTools.NewDuct(thepipe0, closetpoint2, endp1);
                        doc.Regenerate();


                        // The four knee fittings join the chains far piece → sloped duct → near
                        // piece for each duct. Their order matches the end points each duct
                        // shares.
                        CreateKneeFitting(allpipe00, newpipe0, closetpoint1, closetpoint1);
                        CreateKneeFitting(newpipe0, allpipe01, endp0, closetpoint1);
                        CreateKneeFitting(thepipe0, newpipe1, closetpoint2, closetpoint2);
                        CreateKneeFitting(newpipe1, thepipe1, endp1, closetpoint2);
                        doc.Regenerate();
                        //重新生成的管件
                        List<Duct> lismepcurve1 = new List<Duct>();
                        lismepcurve1.Add(allpipe00);
                        lismepcurve1.Add(newpipe0);
                        lismepcurve1.Add(allpipe01);
                        lismepcurve1.Add(newpipe1);
                        lismepcurve1.Add(thepipe1);
                        ModifySideAirVentManager.ModifyDuctSideAirVents(basicductsideairventdatas, lismepcurve1);
                    }
                }
                return;
            }
            catch (Exception ex)
            {
                // The message shown is the exception text. For example, a failed right-angle joint
                // shows the text thrown above.
                MessageBox.Show(ex.Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                EndSubTransaction(subTrans, false);
                return;
            }
            finally
            {
                // The finally block runs on every path, including the early returns inside the
                // try.
                EndSubTransaction(subTrans, true);
            }
        }


        /// <summary>
        ///     函数说明: 以指定角度用弯头连接两根风管
        ///     功能说明: 
        ///     配合相邻风管分层对齐使用
        /// </summary>
        /// <param name="lstMepCv">待连接的风管，取第一根和最后一根</param>
        /// <param name="dEblowAngle">弯头角度</param>
        /// <param name="doc">文档</param>
        /// <returns></returns>
        public static bool ConnectMepEblowFittingForAngle(List<MEPCurve> lstMepCv, double dEblowAngle, Document doc)
        {
            //*********************初始化变量区***********
            //获取第一个风管
            try
            {
                // Only the first and last list entries are used. Entries in between are ignored.
                MEPCurve firstpipe = lstMepCv.First();
                //获取第二个风管
                MEPCurve secondpipe = lstMepCv.Last();
                //创建第一个管道的汇源点
                HYPiping<MEPCurve> hyPiping = new HYPiping<MEPCurve>(firstpipe);
                //创建第二个管道的汇源点对象
                HYPiping<MEPCurve> hyconnectPiping = new HYPiping<MEPCurve>(secondpipe);
                MEPCurve mepBeDependOn = firstpipe;
                // The point to connect from is the midpoint of the two connector origins that
                // GetAppropriateConnector returns for the pair.
                IList<Connector> conn = hyPiping.GetAppropriateConnector(hyconnectPiping.Piping);
                XYZ connPoint = (conn[0].Origin + conn[1].Origin) / 2;
                XYZ tempEndPt = null;
                XYZ tempClosetPt = null;
                LocationCurve curveBeDependOn = mepBeDependOn.Location as LocationCurve;
                XYZ secEndPt0 = curveBeDependOn.Curve.GetEndPoint(0);
                XYZ secEndPt1 = curveBeDependOn.Curve.GetEndPoint(1);
                double dis0 = secEndPt0.DistanceTo(connPoint);
                double dis1 = secEndPt1.DistanceTo(connPoint);
                // The end of the first curve nearer that midpoint is tempEndPt. Its projection
                // onto the second duct's line is tempClosetPt.
                if (dis0 > dis1)
                {
                    tempEndPt = secEndPt1;
                    tempClosetPt = hyconnectPiping.GetLineProject(tempEndPt);
                }
                else
                {
                    tempEndPt = secEndPt0;
                    tempClosetPt = hyconnectPiping.GetLineProject(tempEndPt);
                }

                // oriVec points from the projection toward the point given by GetDistancePoint.
                // centerVec points across the gap from tempEndPt to the projection.
                XYZ originPt = hyconnectPiping.GetDistancePoint(tempClosetPt);
                XYZ ptOnCenterLine = tempClosetPt;
                XYZ oriVec = (originPt - ptOnCenterLine).Normalize();
                XYZ centerVec = (tempClosetPt - tempEndPt).Normalize();
                // The slope is measured from the perpendicular, so the offset along the second
                // duct is tan(π/2 − angle) times the gap. For example, angle π/3 with a gap of 2
                // gives about 0.577 × 2 ≈ 1.155. A right angle gives 0, so curOffset equals the
                // projection.
                double twoLineAngle = Math.PI / 2 - dEblowAngle;
                double eblowLength = tempEndPt.DistanceTo(tempClosetPt);
                double offSetLength = Math.Tan(twoLineAngle) * eblowLength;
                XYZ curOffset = ptOnCenterLine + oriVec.Multiply(offSetLength);
                XYZ itOffSet = (originPt - curOffset).Normalize();
                // If curOffset lands past originPt, the direction from curOffset to originPt
                // reverses and the method reports failure without creating anything.
                if (!oriVec.IsAlmostEqualTo(itOffSet))
                {
                    return false;
                }

                //根据位置创建新风管
                MEPCurve copyCurve =
                    doc.GetElement(
                        ElementTransformUtils.CopyElement(doc, mepBeDependOn.Id,
                            XYZ.Zero).First()) as MEPCurve;
                // The copy of the first duct is made in place, so it keeps that duct's type and
                // size. It is then re-placed, rotated and finally bound from curOffset to
                // tempEndPt, becoming the slanted link.
                LocationCurve copyCurveLocation = copyCurve.Location as LocationCurve;
                copyCurveLocation.Curve = Line.CreateBound(tempEndPt,
                    tempEndPt + oriVec.Multiply(copyCurveLocation.Curve.Length));

                XYZ oriCVec = (tempClosetPt - tempEndPt).Normalize();
                //侧向向量
                XYZ rotateVec = oriVec.CrossProduct(centerVec);
                Line rotateAxis = Line.CreateBound(tempEndPt, tempEndPt + rotateVec.Multiply(0.5));
                double twoVecAngle = oriVec.AngleOnPlaneTo(oriCVec, rotateAxis.Direction);
                ElementTransformUtils.RotateElement(doc, copyCurve.Id, rotateAxis, twoVecAngle);
                // After the rotation, the location is set directly to the link segment. The
                // Regenerate call updates the copy's connectors before they are searched.
                copyCurveLocation.Curve = Line.CreateBound(curOffset, tempEndPt);
                doc.Regenerate();

                double distanceMin = 0;
                // The copy's connector nearest curOffset is paired with the second duct's
                // connector nearest curOffset. The copy's connector at tempEndPt is paired with
                // the first duct's connector there.
                Connector curConnPoint = GetNearPointConnector(copyCurve, curOffset, out distanceMin);
                Connector shouldConnPoint = GetNearPointConnector(copyCurve, tempEndPt, out distanceMin);
                Connector curSecConn = GetNearPointConnector(mepBeDependOn, tempEndPt, out distanceMin);
                Connector targetConn = GetNearPointConnector(hyconnectPiping.Piping, curOffset, out distanceMin);
                // Each elbow is created only when both connectors of its pair were found.
                if (curConnPoint != null && targetConn != null)
                {
                    doc.Create.NewElbowFitting(curConnPoint, targetConn);
                }

                if (curSecConn != null && shouldConnPoint != null)
                {
                    doc.Create.NewElbowFitting(shouldConnPoint, curSecConn);
                }

            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }


        /// <summary>
        ///     获取构件上的点到指定点的最近的连接件，并相应返回
        /// </summary>
        /// <param name="mepElem">MEP构件</param>
        /// <param name="pt">指定点</param>
        /// <param name="dMinDis">最小距离</param>
        public static Connector GetNearPointConnector(MEPCurve mepElem, XYZ pt, out double dMinDis)
        {
            // Null inputs give no connector and a distance of -1. An element with no connectors
            // gives null with the distance left at double.MaxValue.
            if ((mepElem == null) || (pt == null))
            {
                dMinDis = -1;
                return null;
            }

            double minDis = double.MaxValue;
            Connector retConn = null;
            ConnectorSetIterator conIter = mepElem.ConnectorManager.Connectors.ForwardIterator();
            while (conIter.MoveNext())
            {
                var conn = conIter.Current as Connector;
                if (conn != null)
                {
                    XYZ origin = conn.Origin;
                    double dis = pt.DistanceTo(origin);
                    // A strict comparison keeps the first connector found when two are equally
                    // near.
                    if (dis < minDis)
                    {
                        minDis = dis;
                        retConn = conn;
                    }
                }
            }

            dMinDis = minDis;
            return retConn;
        }

        /// <summary>
        /// 获取法向量
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        private XYZ getDirectionK(Curve e, bool isUpward = true)
        {
            // The result lies in the vertical plane of the curve and is perpendicular to it. The
            // isUpward flag picks which of the two opposite normals is returned.
            XYZ k = XYZ.Zero;
            XYZ endpoint1 = e.GetEndPoint(0);
            XYZ endpoint2 = e.GetEndPoint(1);
            XYZ direction = (endpoint2 - endpoint1).Normalize();
            XYZ startpoint = new XYZ(endpoint1.X, endpoint1.Y, 0);
            XYZ endpoint = new XYZ(endpoint2.X, endpoint2.Y, 0);
            XYZ directionFromEnd = (endpoint - startpoint).Normalize();
            //旋转变换
            XYZ sideDirection = Transform.CreateRotation(XYZ.BasisZ, Math.PI / 2).OfVector(directionFromEnd);
            XYZ cross = sideDirection.CrossProduct(direction);
            // The sign is chosen by the angle from cross to +Z measured about sideDirection. For
            // example, a horizontal curve along +X gives side (0,1,0) and cross (0,0,-1). The
            // angle is π, so the else branch runs and isUpward returns (0,0,1).
            if (cross.AngleOnPlaneTo(XYZ.BasisZ, sideDirection) < Math.PI / 2)
            {
                if (isUpward)
                {
                    k = cross;
                }
                else
                {
                    k = -cross;
                }
            }
            else
            {
                if (isUpward)
                {
                    k = -cross;
                }
                else
                {
                    k = cross;
                }
            }

            return k;
        }

        #endregion 相邻矩形风管对齐
    }
}
