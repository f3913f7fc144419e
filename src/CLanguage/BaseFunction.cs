/*
 * Base for callable functions, with a name, a function type, a required Step and an optional empty
 * Init hook.
 */
namespace CLanguage
{
	public abstract class BaseFunction
	{
		public string Name{ get; protected set; }

		public CFunctionType FunctionType{ get; protected set; }

		public abstract void Step (ExecutionState state);

		public virtual void Init (ExecutionState state)
		{
		}
	}
}
