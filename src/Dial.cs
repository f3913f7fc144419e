/*
 * Draws a round dial that edits one numeric value through an EditInfo and turns touches into
 * edits. Dragging on the dial outside its centre reads the finger's angle as a leading digit plus
 * fraction, and multiplies that by a power of ten fixed when the drag began; passing the 1 mark
 * shifts that power by a decade. Each move writes the value to the circuit inside one named edit.
 * A tap in the centre raises EditElementClicked, and the bottom-left button toggles pinning, which
 * stops the dial being cleared while its element exists.
 */
using System;
using System.Linq;
using CrossGraphics;
using System.Drawing;
using Color = CrossGraphics.Color;

namespace Circuit
{
    public class Dial : CanvasContent
    {
        PointF _center;
        float _radius;

        const float PinRadius = 18;

        public Dial()
        {
            // Assigning Theme here runs RefreshColors, because the null backing field differs from
            // the new theme, so every color is set before the first Draw.
            Theme = new WhiteTheme ();
        }

        CircuitElm _element = null;

        public EditInfo Info
        {
            get {
                return _info;
            }
            set {
                if (_info != value) {
                    // A pinned dial refuses to be cleared while its element still exists; once the
                    // element is deleted or the dial unpinned, null is accepted.
                    if (value == null && IsPinned && _element != null && !_element.IsDeleted) {
                        return;
                    }
                    _info = value;	
                    if (_info != null) {
                        _element = _info.Element;
                    }
                    else {
                        _element = null;
                    }
                    DisplayValue ();
                }
            }
        }

        EditInfo _info = null;

        Font _font = Font.SystemFontOfSize (24);
        Font _valfont = Font.BoldSystemFontOfSize (24);
        Font _nameFont = Font.SystemFontOfSize (18);

        Color _highlightColor, _backColor, _midColor, _arrowColor, _pinColor, _clearColor;

        Theme _theme;

        void DisplayValue ()
        {
            SetNeedsDisplay ();
        }
        
        void BeginEditing ()
        {
            // Labels the circuit's edit with the parameter name; both edit helpers do nothing
            // without an EditInfo or a circuit.
            if (_info != null && _info.Circuit != null) {
                _info.Circuit.BeginEdit ("Edit " + _info.Name);
            }
        }
        
        void EndEditing ()
        {
            if (_info != null && _info.Circuit != null) {
                _info.Circuit.EndEdit ();
            }
        }

        /// <summary>
        /// The dial reading, rounded to whole digits in the middle band or one decimal in the outer
        /// band, times the magnitude fixed at drag start: magnitude 100 and reading 4.73 in the
        /// outer band write 4.7 × 100 = 470.
        /// </summary>
        void SetValue ()
        {
            if (_info != null) {
                _info.Value = _lastDialValue.GetUnscaledValue (_largeChanges ? 0 : 1) * _lastMagnitude;
                if (_info.Circuit != null) {
                    _info.Circuit.SetEditValue (_info);
                }
            }
        }

        double CurrentValue
        {
            get {
                if (_info != null) {
                    if (_info.IsIntegral) {
                        return _info.IntegralValue;
                    }
                    else {
                        return _info.Value;
                    }
                }
                return 0;
            }
        }

        string CurrentValueDisplayText {
            get {
                return GetValueDisplayText (CurrentValue);
            }
        }

        static string GetValueDisplayText (double value)
        {
            return Evaluator.PrintString (value, 1, false);
        }

        /// <summary>
        /// Returns the power of ten at or below |d|, so d divided by it has a leading digit from 1
        /// to 9: 470 gives 100, 0.05 gives 0.01, and 0 gives 1 instead of taking log10(0).
        /// </summary>
        static double GetMagnitude (double d)
        {
            if (d < 0) {
                d = -d;
            }
            if (d == 0) {
                return 1;
            }
            else {
            double log10 = Math.Log10 (d);
            double power = Math.Floor (log10);
            return Math.Pow (10, power);
            }
        }

        /// <summary>
        /// Rounds half up by adding 0.5 and truncating, which fits the positive readings here:
        /// Round(4.75, 1) = (int)48.0 / 10 = 4.8. Counts other than 0, 1 and 2 return v unchanged.
        /// </summary>
        static double Round (double v, int numDecimal)
        {
            if (numDecimal == 0) {
                return (int) (v + 0.5);
            }
            else if (numDecimal == 1) {
                return (int)(v *10+0.5) / 10.0;
            }
            else if (numDecimal == 2) {
                return (int)(v *100+0.5) / 100.0;
            }
            return v;
        }

        bool _isPinned = false;
        public bool IsPinned
        {
            get { return _isPinned; }
            set {
                if (_isPinned != value) {
                    _isPinned = value;
                    RefreshColors ();
                    SetNeedsDisplay ();
                    OnPropertyChanged ("IsPinned");
                }
            }
        }

        public event EventHandler EditElementClicked = delegate {};

        public string Caption
        {
            get
            {
                if (_info == null)
                    return "";
                else if (_element != null && !string.IsNullOrEmpty(_element.Name))
                {
                    return _element.Name + " " + _info.Name;
                }
                else
                {
                    return _info.Name;
                }
            }
        }

        /// <summary>
        /// Set when a drag starts in the middle band, which rounds to whole digits; it outlasts the
        /// drag and still picks the rounding Draw shows.
        /// </summary>
        bool _largeChanges = false;

        bool _dragging = false;

        /// <summary>
        /// Places a reading on a circle of radius r: subtracting π/2 turns the dial's top-based
        /// angle into the screen's right-based one, so angle 0 lies straight above the centre.
        /// </summary>
        PointF GetLocationOf (double unscaledValue, float r, float da = 0.0f)
        {
            var a = DialValue.GetAngleFromUnscaledValue (unscaledValue) - Math.PI / 2 + da;
			var c = (float)Math.Cos (a);
            var s = (float)Math.Sin (a);
            return new PointF (_center.X + r * c, _center.Y + r * s);
        }

        const float HalfArrowAngle = 0.209439510f;

        /// <summary>
        /// Measures p's angle from straight up, growing clockwise on the y-down screen, normalised
        /// to [0, 2π): a point right of the centre gives π/2.
        /// </summary>
        DialValue GetValueAt (PointF p)
        {
            DialValue dv;

            var x = p.X - _center.X;
            var y = p.Y - _center.Y;
            
            // Flip to screen
			var sx = -y;
			var sy = x;
            
            var a = Math.Atan2 (sy, sx);
            
            if (a < 0) {
                a += Math.PI * 2;
            }
            
            dv.Angle = a;
            return dv;
        }

        /// <summary>
        /// Maps between angles and readings: each unit of reading spans DA radians clockwise from
        /// the top, and the first sector, below the 1 mark, reads as 9 plus its fraction.
        /// </summary>
        struct DialValue
        {
            public double Angle;
            const double DA = 0.6981317007977318;
            const double PI2 = Math.PI * 2;
            public static readonly double AngleFor1 = GetAngleFromUnscaledValue (1);
            /// <summary>
            /// Signed shortest turn from a1 to a2, folded into [-π, π], so a step across the top
            /// counts as a small move rather than nearly a full turn.
            /// </summary>
            static double AngleTo (double a1, double a2)
            {
                var a = a2 - a1;
                if (a < -Math.PI) {
                    a = PI2 + a;
                }
                else if (a > Math.PI) {
                    a = -PI2 + a;
                }
                return a;
            }
            double AngleBetween (DialValue next)
            {
                return AngleTo (Angle, next.Angle);
            }
            /// <summary>
            /// True when the move to next passes the 1 mark: it must turn the same way as the mark
            /// lies and strictly farther, so stopping exactly on the mark does not count.
            /// </summary>
            public bool CrossedOne (DialValue next)
            {
                var ab = AngleBetween (next);
                var a1 = AngleTo (Angle, AngleFor1);
                if (ab < 0 && a1 < 0) {
                    return ab < a1;
                }
                else if (ab > 0 && a1 > 0) {
                    return ab > a1;
                }
                else {
                    return false;
                }
            }
            /// <summary>
            /// m counts whole DA sectors and r is the fraction into the next: an angle of 2.5 × DA
            /// gives m = 2, r = 0.5, reading 2.5 before rounding.
            /// </summary>
            public double GetUnscaledValue (int numDecimal)
            {
                var m = (int)(Angle / DA);
                var r = (Angle - DA*m) / DA;
                if (m == 0)
                    m = 9;
                
                return Round (m + r, numDecimal);
            }
            public static double GetAngleFromUnscaledValue (double unscaledValue)
            {
                var a = unscaledValue * DA;
                if (a >= PI2)
                    a -= PI2;
                return a;
            }
            public override string ToString ()
            {
                return string.Format ("{0:0.0} {1:0}", GetUnscaledValue(1), Angle * 180/Math.PI);
            }
        }

        void TogglePin ()
        {
            IsPinned = !IsPinned;
            SetNeedsDisplay ();
        }

        bool IsPointInPin (PointF pt) { return (pt.X <= 36) && (pt.Y >= Frame.Height - 36); }
        bool IsPointInInner (PointF pt) {
            var dist = PointEx.DistanceTo(_center, pt);
            return dist <= _midStartRadius;
        }
        bool IsPointInRadius (PointF pt) {
            var dist = PointEx.DistanceTo(_center, pt);
            return dist <= _radius;
        }

        public override void TouchesBegan (CanvasTouch[] touches, CanvasKeys keys)
        {
            var touch = touches.FirstOrDefault ();
            if (_dragging) {
                return;
            }
            
            // Regions are tested pin, inner disk, then whole dial, so dragging starts only in the
            // band from a third of the radius to the rim; touches outside the rim do nothing.
            if (IsPointInPin (touch.CanvasLocation)) {
                TogglePin ();
            }
            else if (IsPointInInner (touch.CanvasLocation)) {
                EditElementClicked (this, EventArgs.Empty);
            }
            else if (IsPointInRadius (touch.CanvasLocation)) {
                _dragging = true;
                BeginEditing ();
                // Below two thirds of the radius the drag steps whole digits; farther out it steps
                // tenths.
                _largeChanges = PointEx.DistanceTo(_center, touch.CanvasLocation) < _midEndRadius;
                // The decade is fixed from the value at drag start, so the dial only replaces
                // leading digits: 470 keeps magnitude 100 until the 1 mark is crossed.
                _lastMagnitude = GetMagnitude (CurrentValue);
                _lastDialValue = GetValueAt (touch.CanvasLocation);
                SetValue ();
                DisplayValue ();
            }
        }

        double _lastMagnitude = 0;
        DialValue _lastDialValue;

        public override bool TouchesMoved (CanvasTouch[] touches)
        {
            if (!_dragging)
                return false;
            
            var touch = touches.FirstOrDefault ();
            var dialValue = GetValueAt (touch.CanvasLocation);
            // Passing the 1 mark clockwise moves up a decade, so 9.5 × 100 runs on to 1.2 × 1000;
            // passing it counter-clockwise drops a decade.
            if (_lastDialValue.CrossedOne (dialValue)) {
                if (dialValue.Angle > DialValue.AngleFor1) {
                    _lastMagnitude *= 10;
                } else {
                    _lastMagnitude /= 10;
                }
            }
            _lastDialValue = dialValue;
            SetValue ();
            DisplayValue ();
            
            return true;
        }

        /// <summary>
        /// Every BeginEditing from a drag is balanced here or in TouchesCancelled, and only then:
        /// a tap on the centre has opened the inspector, whose edit must stay open.
        /// </summary>
        public override void TouchesEnded (CanvasTouch[] touches)
        {
            if (_dragging) EndEditing ();
            _dragging = false;
        }

        public override void TouchesCancelled (CanvasTouch[] touches)
        {
            TouchesEnded (touches);
        }

        public Theme Theme
        {
            get { return _theme; }
            set {
                if (_theme != value) {
                    _theme = value;
                    if (_theme == null) {
                        _theme = new WhiteTheme ();
                    }
                    RefreshColors ();
                    OnPropertyChanged ("Theme");
                    SetNeedsDisplay ();
                }
            }
        }
        
        void RefreshColors ()
        {
            // Pinned dials draw opaque, unpinned ones at alpha 220; the arrow stays opaque and the
            // clear fill half transparent either way.
            var a = IsPinned ? 255 : 220;
            _highlightColor = _theme.SelectColor.WithAlpha (a);
            var f = (int)(_theme.TextColor.Red * 0.1f + _theme.BackgroundColor.Red * 0.9f);
            
            _midColor = new Color (f, f, f).WithAlpha (a);
            _backColor = _theme.BackgroundColor.WithAlpha (a);
            _arrowColor = _theme.SelectColor.WithAlpha (255);
            _pinColor = _theme.SelectColor.WithAlpha (a);
            _clearColor = _theme.BackgroundColor.WithAlpha (128);
        }
        
        float _midStartRadius = 2;
        float _midEndRadius = 2;

        void Measure ()
        {
            var r = Frame;
            // Fits the dial in the frame's shorter side less 9 units: a 209 × 309 frame gives
            // radius 100. The inner disk ends at a third of it and the middle band at two thirds,
            // the same radii the touch regions use.
            _radius = Math.Min (r.Width - 9, r.Height - 9) / 2;
            _center = new PointF (r.X + r.Width / 2, r.Y + r.Height / 2);

            _midStartRadius = _radius * 0.33333334f;
            _midEndRadius = _radius * 0.6666667f;

        }

        public override void Draw (IGraphics g)
        {
            Measure ();

            g.SetColor (_clearColor);
            g.FillOval (_center.X - _radius, _center.Y - _radius, _radius * 2, _radius * 2);

            g.SetColor (_backColor);
            g.FillOval (_center.X - _midStartRadius, _center.Y - _midStartRadius, _midStartRadius * 2, _midStartRadius * 2);

            g.SetColor (_midColor);
            var mr = (_midStartRadius + _midEndRadius) / 2;
            g.DrawOval (_center.X - mr, _center.Y - mr, mr * 2, mr * 2, _midEndRadius - _midStartRadius);

            var s = CurrentValueDisplayText;
            g.SetFont (_valfont);
            g.SetColor (_theme.SelectColor);
            var fm = g.GetFontMetrics ();
            var sw = fm.StringWidth (s);
            g.DrawString (s, _center.X-sw/2, _center.Y-fm.Height/2);

            // Rounds the leading digit as a drag would and highlights any label within 0.05 of it:
            // 470 gives 4.7, marking no label with tenths, but 5, marking label 5, after a
            // middle-band drag.
            var mag = GetMagnitude (CurrentValue);
            var v = CurrentValue / mag;
            int numDecimal = _largeChanges ? 0 : 1;
            var rd = Round (v, numDecimal);
            
            g.SetFont (_font);
            fm = g.GetFontMetrics ();
            for (var x = 1; x <= 9; x++) {
                var pt = GetLocationOf (x, mr);
                s = x.ToString ();
                sw = fm.StringWidth (s);
                if (Math.Abs (rd - x) < 0.05) {
                    g.SetColor (_theme.SelectColor);
                }
                else {
                    g.SetColor (_theme.TextColor);
                }
                g.DrawString (s, pt.X-sw/2, pt.Y-fm.Height/2);
            }

            g.SetColor (_highlightColor);
            g.DrawOval (_center.X - _midEndRadius, _center.Y - _midEndRadius, _midEndRadius * 2, _midEndRadius * 2, 3);

            g.SetColor (_midColor);
            g.DrawOval (_center.X - _radius, _center.Y - _radius, _radius * 2, _radius * 2, 2);

            // During a drag the arrow follows the finger's raw angle; otherwise it points at the
            // rounded reading, shifted by π/2 into screen terms.
            var a = (_dragging ? _lastDialValue.Angle : DialValue.GetAngleFromUnscaledValue (rd)) - Math.PI / 2;

            g.SetColor (_arrowColor);
			g.FillArc (_center.X, _center.Y, _radius, (float)(-a - HalfArrowAngle), (float)(-a + HalfArrowAngle));
            // The polygon is rebuilt only when the angle moves more than 0.01 rad or the frame
            // changes, and not before the first layout gives a radius.
            if (_arrowPoly == null || Math.Abs (a - _arrowPolyAngle) > 0.01 || _arrowPolyFrame != Frame) {
                if (_radius > 0) {
                    _arrowPolyAngle = a;
                    _arrowPolyFrame = Frame;
                    _arrowPoly = new Polygon ();
                    // Four points: the middle band's outer edge at angle a, then three points on
                    // the rim at a - HalfArrowAngle, a and a + HalfArrowAngle.
                    _arrowPoly.AddPoint (GetPointAtScreenAngle (_midEndRadius, a));
                    _arrowPoly.AddPoint (GetPointAtScreenAngle (_radius, a - HalfArrowAngle));
                    _arrowPoly.AddPoint (GetPointAtScreenAngle (_radius, a));
                    _arrowPoly.AddPoint (GetPointAtScreenAngle (_radius, a + HalfArrowAngle));
                }
            }
            if (_arrowPoly != null) {
                g.FillPolygon(_arrowPoly);
            }

            int PinMargin = 2;

            // The pin ring is drawn in the pin color; its inside takes that color only when pinned
            // and the translucent clear color otherwise.
            g.SetColor (_pinColor);
            g.DrawOval (PinMargin, Frame.Height - PinMargin - PinRadius * 2, PinRadius * 2, PinRadius * 2, PinMargin);

            if (!IsPinned) {
                g.SetColor (_clearColor);
            }
            g.FillOval (3*PinMargin, Frame.Height - PinRadius * 2 + PinMargin, PinRadius * 2 - PinMargin * 4, PinRadius * 2 - PinMargin * 4);
            
            s = Caption;
            if (!string.IsNullOrWhiteSpace(s)) {
                g.SetFont (_nameFont);
                fm = g.GetFontMetrics ();
                sw = fm.StringWidth (s);
                int m = 4;
                var h = (fm.Height + m * 2);
                var cy = _radius - h;
                g.SetColor (_backColor);
                g.FillRoundedRect (_center.X - sw / 2 - m, _center.Y + cy, sw + m * 2, h, m);
                g.SetColor (_theme.SelectColor);
                g.DrawString (s, _center.X-sw/2, _center.Y+cy+m);
            }
        }

        PointF GetPointAtScreenAngle (float r, double screenAngle)
        {
            return new PointF (_center.X + r * (float)Math.Cos (screenAngle),
                _center.Y + r * (float)Math.Sin (screenAngle));
        }
        
        double _arrowPolyAngle;
        RectangleF _arrowPolyFrame;
        Polygon _arrowPoly;
    }
}
