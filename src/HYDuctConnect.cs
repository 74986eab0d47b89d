namespace WelviVio.HVAC
{
    /// <summary>
    /// 风管连接
    /// </summary>
    public class HYDuctConnect
    {
    }
}
