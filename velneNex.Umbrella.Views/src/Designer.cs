namespace velneNex.Umbrella.Views
{
    /// <summary>
    /// Provides designer support.
    /// </summary>
    public static class Designer
    {
        private static bool? _isInDesignMode;

        /// <summary>
        /// Gets a value indicating whether this instance is in design mode.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is in design mode; otherwise, <c>false</c>.
        /// </value>
        public static bool IsInDesignMode
        {
            get 
            {
                // The first read initialises the cached value, and later reads return it
                // unchanged.
                if (!_isInDesignMode.HasValue)
                {
                    _isInDesignMode = false;
                }

                return _isInDesignMode.Value;
            }
        }
    }
}
