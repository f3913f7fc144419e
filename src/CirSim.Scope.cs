using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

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
            // The solution just found is for SimTime, the time the sources were evaluated at, so
            // tracks in t line up with the sources.
            var t = SimTime;
            foreach (var s in scopes) {
                s.Sample (t);
            }
        }

        /// <summary>
        /// The active scope's permanent tracks, two tokens each: the URL-escaped expression (elements
        /// as E&lt;index&gt;.&lt;info row&gt;) and the track's own dump. Empty with no scope.
        /// </summary>
        partial void DumpScopes (ref string line)
        {
            var s = ActiveScope;
            if (s == null) {
                return;
            }
            var tracks = s.Tracks.Where (t => t.RetentionPolicy == ScopeTrackRetentionPolicy.Permanent).ToList ();
            var elms = GetAllElements ();
            line = string.Join (" ", tracks.Select (t =>
                Uri.EscapeDataString (t.Expression.Dump (CultureInfo.InvariantCulture, tracks, elms)) + " " +
                t.Dump (CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Replaces the active scope's tracks with the line's (making a scope when the line has
        /// tracks and there is none). Formulas are parsed in the current culture, as typed; a
        /// track that does not parse is left out.
        /// </summary>
        partial void ReadScopes (string line)
        {
            var tokens = line.Split (new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var s = ActiveScope;
            if (s == null) {
                if (tokens.Length == 0) {
                    return;
                }
                s = new Scope ();
                AddScope (s);
            }
            s.ClearTracks ();
            var elms = GetAllElements ();
            for (int i = 0; i + 1 < tokens.Length; i += 2) {
                try {
                    var e = Expression.Parse (Uri.UnescapeDataString (tokens[i]), elms, CultureInfo.CurrentCulture);
                    // A lone element value is rebuilt without its text, so it dumps by the
                    // element's index at the time and follows later deletions.
                    var ev = e as ElementValueExpression;
                    if (ev != null) {
                        e = new ElementValueExpression (ev.Element, ev.ValueIndex);
                    }
                    var t = s.AddTrack (e, ScopeTrackRetentionPolicy.Permanent);
                    if (t != null) {
                        t.ReadDump (tokens[i + 1], CultureInfo.InvariantCulture);
                    }
                } catch (Exception ex) {
                    Log.Error (ex);
                }
            }
        }
    }
}
