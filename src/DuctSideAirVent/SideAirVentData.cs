using Autodesk.Revit.DB;

namespace WelviVio.HVAC.DuctSideAirVent
{
    /// <summary>
    /// 风管侧风口记录
    /// </summary>
    public class SideAirVentData
    {
        /// <summary>
        /// 构造
        /// </summary>
        public SideAirVentData(FamilyInstance airTerminal) => AirTerminal = airTerminal;

        /// <summary>
        /// 风口
        /// </summary>
        public FamilyInstance AirTerminal { get; }
    }
}
