/*
 * Represents one named feature switch, either a fixed true/false value or a callback evaluated on
 * every read.
 */
using System;

namespace Brinevex.FeatureAccessManagement
{
    public class FeatureGate
    {
        private readonly bool _isEnabled;
        private readonly Func<bool> callback;

        private FeatureGate(string name)
        {
            this.Name = name;
        }

        public FeatureGate(string name, bool isEnabled) : this(name)
        {
            this._isEnabled = isEnabled;
        }

        /// <summary>
        /// Used when feature access is conditional.
        /// </summary>
        public FeatureGate(string name, Func<bool> callback) : this(name)
        {
            this.callback = callback;
        }

        public bool IsEnabled
        {
            get
            {
                // A callback takes precedence over _isEnabled, which stays false for gates built
                // with the callback constructor. The callback runs on each read, so results can
                // vary between calls.
                if (this.callback != null)
                {
                    return this.callback();
                }

                return this._isEnabled;
            }
        }

        public string Name { get; }

        public bool IsConditional => this.callback != null;
    }
}
