namespace Traffic_Assistant
{
    /// <summary>
    /// Provides application-wide access to the view model locator
    /// </summary>
    public static class App
    {
        /// <summary>
        /// Stays null until Locator is first read, which creates it.
        /// </summary>
        static ViewModelLocator _locator;

        /// <summary>
        /// Global ViewModel Locator
        /// </summary>
        public static ViewModelLocator Locator => _locator ?? (_locator = new ViewModelLocator());
    }



}
