using Autodesk.Revit.DB;

namespace WelviVio.Revit.HYOutDataClass
{
    /// <summary>
    /// 管道连接件
    /// </summary>
    public class HYPipeConnector
    {
        /// <summary>
        /// 构造
        /// </summary>
        public HYPipeConnector(Connector connector) => Connector = connector;

        /// <summary>
        /// 连接件
        /// </summary>
        public Connector Connector { get; }
    }
}
