/*
 * Defines the color palettes the UI draws with. An abstract base exposes every color as a property
 * with a protected setter, and each concrete theme fills them in its constructor and reports a
 * display name. The base constructor runs first and sets the reticle, wiring, error and gauge
 * colors shared by all themes. Each of the three subclasses then assigns the remaining eighteen
 * properties. A subclass could replace a shared color by assigning it again, because its
 * constructor body runs after the base one.
 */
using CrossGraphics;

namespace Circuit
{
    public abstract class Theme
    {
        /// <summary>
        /// Only the shared colors are set here. Every other property keeps the default Color value
        /// until a subclass constructor assigns it.
        /// </summary>
        public Theme()
        {
            // The reticle colors reuse the RGB values of the wiring colors below at alpha 64,
            // giving a translucent counterpart of each opaque wiring color.
            ReticleBadColor = new Color(251, 207, 85, 64);
            ReticleOnNodeColor = new Color(53, 120, 37, 64);
            WiringLineColor = new Color(251, 207, 85);
            WiringOnNodeColor = new Color(53, 120, 37);

            ErrorColor = Colors.Red.WithAlpha(192);
            ErrorTextColor = Colors.White;
            
            GaugeBackgroundColor = Colors.DarkGray;
            GaugeLabelColor = Colors.LightGray;
            GaugeValueColor = Colors.White;
        }
        
        /// <summary>
        /// Each concrete theme returns a fixed name, such as "Black".
        /// </summary>
        public abstract string Name { get; }
        public Color ElementColor { get; protected set; }
        public Color ElementFillColor { get; protected set; }
        public Color ElementSecondaryColor { get; protected set; }
        public Color ElementTextColor { get; protected set; }
        public Color CircuitNameColor { get; protected set; }
        public Color TextColor { get; protected set; }
        /// <summary>
        /// This holds a texture name rather than a color. PaperTheme is the only theme that sets it
        /// to a name.
        /// </summary>
        public string BackgroundTexture { get; protected set; }
        public Color BackgroundColor { get; protected set; }
        public Color TextBackgroundColor { get; protected set; }
        public Color PanelBackgroundColor { get; protected set; }
        public Color ToolbarBackgroundColor { get; protected set; }
        public Color GridLightLineColor { get; protected set; }
        public Color GridDarkLineColor { get; protected set; }
        public Color LedLitColor { get; protected set; }
        public Color LedDimColor { get; protected set; }
        public Color SelectColor { get; protected set; }
        public Color SelectIndirectColor { get; protected set; }
        public Color SelectTextColor { get; protected set; }
        
        public Color ReticleBadColor { get; protected set; }
        public Color ReticleOnNodeColor { get; protected set; }
        public Color WiringLineColor { get; protected set; }
        public Color WiringOnNodeColor { get; protected set; }

        public Color ErrorColor { get; protected set; }
        public Color ErrorTextColor { get; protected set; }

        public Color GaugeBackgroundColor { get; protected set; }
        public Color GaugeLabelColor { get; protected set; }
        public Color GaugeValueColor { get; protected set; }
    }
    
    public class BlackTheme : Theme
    {
        public BlackTheme()
        {
            ElementColor = new Color(212, 212, 212);
            ElementSecondaryColor = Colors.White;
            ElementTextColor = Colors.White;
            ElementFillColor = Colors.Black.WithAlpha(106);
            
            TextColor = Colors.White;
            CircuitNameColor = new Color(212, 212, 212);
            
            SelectColor = new Color(52, 120, 184);
            // This is derived from SelectColor, so it must come after that assignment. Integer
            // division takes a third of the alpha, so an alpha of 255 would become 85.
            SelectIndirectColor = SelectColor.WithAlpha(SelectColor.Alpha/3);
            SelectTextColor = new Color(255, 255, 255);
            
            BackgroundTexture = "";
            BackgroundColor = Colors.Black;
            // Reuses the element fill color. It must follow the ElementFillColor assignment, or it
            // would read the default value.
            TextBackgroundColor = ElementFillColor;
            
            GridLightLineColor = new Color(48, 48, 48);
            GridDarkLineColor = new Color(64, 64, 64);
            
            LedLitColor = new Color(0, 212, 0);
            LedDimColor = new Color(32, 64, 32);
            
            PanelBackgroundColor = new Color(16, 16, 16);
            ToolbarBackgroundColor = Colors.Black;
        }
        
        public override string Name
        {
            get { return "Black"; }
        }
    }

    public class WhiteTheme : Theme
    {
        public WhiteTheme()
        {
            ElementColor = Colors.Black;
            
            ElementFillColor = Colors.White.WithAlpha(212);
            ElementSecondaryColor = new Color(51, 51, 51);
            ElementTextColor = Colors.Black;
            TextColor = Colors.Black;
            
            CircuitNameColor = new Color(124, 129, 146);
            
            SelectColor = new Color(52, 120, 184);
            // Same derivation as in BlackTheme. Keep it after SelectColor.
            SelectIndirectColor = SelectColor.WithAlpha(SelectColor.Alpha/3);
            SelectTextColor = new Color(255, 255, 255);
            
            BackgroundTexture = "";
            BackgroundColor = Colors.White;
            // As in BlackTheme, this reuses the translucent element fill and depends on the
            // assignment above it.
            TextBackgroundColor = ElementFillColor;
        
            GridLightLineColor = new Color(235, 237, 244);
            GridDarkLineColor = new Color(134, 139, 156);
            
            LedLitColor = new Color(0, 212, 0);
            LedDimColor = new Color(200, 212, 200);
            
            PanelBackgroundColor = new Color(210, 212, 219);
            ToolbarBackgroundColor = Colors.White;
        }
        
        
        public override string Name
        {
            get { return "White"; }
        }
    }
    
    public class PaperTheme : Theme
    {
        public PaperTheme()
        {
            ElementColor = Colors.Black;
            
            ElementFillColor = Colors.White.WithAlpha(212);
            
            ElementSecondaryColor = Colors.Black;
            ElementTextColor = Colors.Black;
            TextColor = Colors.Black;

            CircuitNameColor = new Color(83, 155, 163);
            
            SelectColor = new Color(59, 191, 191);
            // The indirect selection color follows PaperTheme's own teal SelectColor, not the blue
            // used by the other two themes.
            SelectIndirectColor = SelectColor.WithAlpha(SelectColor.Alpha/3);
            SelectTextColor = new Color(255, 255, 255);
            
            BackgroundTexture = "Paper";
            BackgroundColor = new Color(252, 253, 232);
            // Unlike the other themes, the text background is the background color at alpha 212
            // rather than the element fill. It must therefore follow BackgroundColor.
            TextBackgroundColor = BackgroundColor.WithAlpha(212);
        
            GridLightLineColor = new Color(205, 224, 217);
            GridDarkLineColor = new Color(83, 155, 163);
            
            LedLitColor = new Color(0, 212, 0);
            LedDimColor = new Color(200, 212, 200);
            
            PanelBackgroundColor = new Color(205, 224, 217);
            ToolbarBackgroundColor = Colors.White;
        }
        
        
        public override string Name
        {
            get { return "Paper"; }
        }
    }
}
