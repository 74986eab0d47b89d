/*
 * Finds the air terminals tapped onto a duct's side and moves each one onto whichever duct in a
 * list runs closest to it. One method collects the terminals joined to a duct's side connectors;
 * the other disconnects each terminal and taps it onto the duct whose clamped centre-line
 * projection is nearest its point.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using WelviVio.Revit;

namespace WelviVio.HVAC.DuctSideAirVent
{
    /// <summary>
    /// 风管侧风口管理
    /// </summary>
    public class ModifySideAirVentManager
    {
        /// <summary>
        /// 获取风管侧面连接的风口
        /// </summary>
        public static List<SideAirVentData> GetOneDuctSideAirVents(Duct duct)
        {
            // Only Curve connectors are side taps, so End connectors, which lead to neighbouring
            // ducts or elbows, are skipped.
            return duct.ConnectorManager.Connectors.Cast<Connector>()
                .Where(conn => conn.ConnectorType == ConnectorType.Curve)
                .SelectMany(conn => conn.AllRefs.Cast<Connector>())
                .Select(other => other.Owner as FamilyInstance)
                .Where(airTerminal => airTerminal != null)
                .Select(airTerminal => new SideAirVentData(airTerminal)).ToList();
        }

        /// <summary>
        /// 把风口从原风管上取下，重新连接到中心线离它最近的风管上
        /// </summary>
        public static void ModifyDuctSideAirVents(List<SideAirVentData> vents, List<Duct> ducts)
        {
            foreach (SideAirVentData vent in vents)
            {
                Connector conn = vent.AirTerminal.MEPModel.ConnectorManager.Connectors.Cast<Connector>().First();
                conn.AllRefs.Cast<Connector>().ToList().ForEach(conn.DisconnectFrom);
                XYZ location = (vent.AirTerminal.Location as LocationPoint).Point;
                // Distance is measured to each duct's projection clamped to its ends, so a duct
                // whose line passes near but whose segment stops short can lose; ties go to the
                // earliest duct in the list.
                Duct nearest = ducts.OrderBy(d => new HYPiping<Duct>(d).GetProject(location).DistanceTo(location)).First();
                MechanicalUtils.ConnectAirTerminalOnDuct(vent.AirTerminal.Document, vent.AirTerminal.Id, nearest.Id);
            }
        }
    }
}
