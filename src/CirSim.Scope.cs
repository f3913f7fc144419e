using System.Collections.Generic;

namespace Circuit
{
    public partial class CirSim
    {
        readonly List<Scope> _scopes = new List<Scope> ();

        /// <summary>
        /// The scope added last, or null.
        /// </summary>
        public Scope ActiveScope {
            get {
                lock (_scopes) {
                    return _scopes.Count > 0 ? _scopes[_scopes.Count - 1] : null;
                }
            }
        }

        public void AddScope (Scope s)
        {
            s.Circuit = this;
            lock (_scopes) {
                _scopes.Add (s);
            }
        }

        partial void OnStepped ()
        {
            Scope[] scopes;
            lock (_scopes) {
                scopes = _scopes.ToArray ();
            }
            foreach (var s in scopes) {
                s.Sample (SimTime);
            }
        }
    }
}
