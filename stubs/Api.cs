// Stand-in for the licence service Aldelix_Sdk.FanWa.Api of the outside SDK Aldelix_Sdk.
// Like a licence server that is not there, it always refuses.
namespace Aldelix_Sdk.FanWa
{
    public static class Api
    {
        /// <summary>
        /// 授权校验：替身总是拒绝
        /// </summary>
        public static bool Temp(string appId)
        {
            return false;
        }
    }
}
