using System.Collections.Generic;

namespace Elvavex.Config
{
    /// <summary>
    /// The global SMTP account and per-site accounts keyed by site name.
    /// </summary>
    public class SmtpConfig : ConfigBase, ISystemConfig
    {
        public SmtpConfig()
        {
            singleUUID = nameof(SmtpConfig);
        }

        public Smtp Global { get; set; }

        public IDictionary<string, Smtp> Sites { get; set; } = new Dictionary<string, Smtp>();
    }
}
