/*
 * Base for canvas interaction modes in which every hook has a no-op default, so a subclass
 * overrides only the touch and drawing steps it uses. By default a mode does not claim touches,
 * delays content touches and returns true when touches end.
 */
using CrossGraphics;

namespace Circuit
{
    public abstract class InteractionMode
    {
        public ICircuitView View { get; private set; }
        public InteractionMode(ICircuitView view) {
            this.View = view;
        }

        public virtual void Draw(CirSim circuit, IGraphics g, float pointsPerInch){
        }

        public virtual bool DelaysContentTouches { get { return true; } }
        /// <summary>
        /// Returns null unless a subclass overrides it.
        /// </summary>
        public virtual InteractionMode GetAlternateBeginMode (ICircuitView canvas, CanvasTouch[] touches)
        {
            return null;
        }

        public virtual bool TouchesShouldBegin(CirSim circuit, CanvasTouch[] touches) { return false; }
        public virtual void TouchesBegan (CirSim circuit, CanvasTouch[] touches, CanvasKeys keys){
        }
        public virtual void TouchesMoved(CirSim circuit, CanvasTouch[] touches, CanvasKeys keys){
        }
        public virtual bool TouchesEnded(CirSim circuit, CanvasTouch[] touches){
            return true;
        }
        public virtual void TouchesCancelled (CirSim circuit, CanvasTouch[] touches)
        {
        }
    }
}
