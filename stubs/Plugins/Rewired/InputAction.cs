// Replaces Rewired's InputAction (Rewired): an action players can perform.
namespace Rewired
{
    /// <summary>
    /// An action with its id, name and map category; registered by the host through
    /// <see cref="ReInput.MappingHelper.AddAction"/>.
    /// </summary>
    public class InputAction
    {
        internal InputAction(int id, string name, int categoryId)
        {
            this.id = id;
            this.name = name;
            this.categoryId = categoryId;
        }

        /// <summary>The action id.</summary>
        public int id { get; }

        /// <summary>The action name.</summary>
        public string name { get; }

        /// <summary>The map category whose enabled state gates the action.</summary>
        public int categoryId { get; }
    }
}
