namespace MeldaRix.Lorroro
{
    /// <summary>
    /// Describes support contact phone numbers
    /// </summary>   
    public sealed class SupportPhoneNumber
    {
        /// <summary>
        /// The label shown alongside the number.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The display order
        /// </summary>
        public int DisplayOrder { get; set; }

        /// <summary>
        /// The number to display to customers
        /// </summary>
        public string DisplayNumber { get; set; }

        /// <summary>
        /// Whether the number shows regardless of other display choices.
        /// </summary>
        public bool ShowAlways { get; set; }
    }    
}
