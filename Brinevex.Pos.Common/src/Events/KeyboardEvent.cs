using Brinevex.Modularity.Infrastructure.Events;

namespace Brinevex.Pos.Common.Events
{
    /// <summary>
    /// Posted to interact with soft keyboard.
    /// </summary>
    public class KeyboardEvent : CompositeEvent<KeyboardVisibilityPayload>
    {
    }

    /// <summary>
    /// Soft keyboard properties.
    /// </summary>
    public class KeyboardVisibilityPayload
    {
        #region Fields

        /// <summary>
        /// These defaults make a bare payload mean a visible, closable keyboard in lower case.
        /// </summary>
        private bool _isUpperCase = false;
        private bool _isVisible = true;
        private bool _canClose = true;

        #endregion

        public KeyboardVisibilityPayload()
        {   
        }

        public KeyboardVisibilityPayload(bool isVisible) : this()
        {
            IsVisible = isVisible;
        }

        /// <summary>
        /// Chains through the single-flag constructor, so visibility is set before CanClose.
        /// </summary>
        public KeyboardVisibilityPayload(bool isVisible, bool canUserClose) : this(isVisible)
        {
            CanClose = canUserClose;
        }

        #region Properties

        /// <summary>
        /// Gets or sets whether keyboard can be closed. Defaults to <c>true</c>
        /// </summary>
        public bool CanClose { get { return _canClose; } set { _canClose = value; } }

        /// <summary>
        /// Gets or sets whether keyboard whould be visible. Defaults to <c>true</c>
        /// </summary>
        public bool IsVisible { get { return _isVisible; } set { _isVisible = value; } }

        /// <summary>
        /// Gets or sets whether keyboard is in upper case. Defaults to <c>false</c>
        /// </summary>
        public bool IsUpperCase { get { return _isUpperCase; } set { _isUpperCase = value; } }

        public bool IsShiftPressed { get; set; }

        /// <summary>
        /// Null means no offset was given.
        /// </summary>
        public double? KeyboardOffset { get; set; }

        public bool Force { get; set; }

        #endregion
    }
}
