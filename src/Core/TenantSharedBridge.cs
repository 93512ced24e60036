using System.Threading;

namespace BelteLin.Core
{
    /// <summary>
    /// Holds the tenant id of the current async flow.
    /// </summary>
    public class TenantSharedBridge
    {
        private readonly AsyncLocal<string> _tenantId = new AsyncLocal<string>();

        public static TenantSharedBridge Instance { get; } = new TenantSharedBridge();

        public string Get()
        {
            return _tenantId.Value;
        }

        public void Set(string tenantId)
        {
            _tenantId.Value = tenantId;
        }
    }
}
