/*
 * Runs the inherited query with an Init that always returns true, so no check stops it.
 */
namespace PelsaVia.mySystem
{
    /// <summary>
    /// 启动时不等手机就查询网络接口，页面先拿到地址；WebProviderInfosAction1 找到手机后再查一次
    /// </summary>
    public class WebProviderInfosAction : WebProviderInfosAction1
    {
        public override bool Init()
        {
            return true;
        }
    }
}
