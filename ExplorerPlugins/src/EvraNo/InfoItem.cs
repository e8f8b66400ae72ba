namespace ExplorerPlugins.EvraNo
{
    /// <summary>
    /// For saving a name and a value in a object.
    /// </summary>
    public class InfoItem
    {
        /// <summary>
        /// Name attribut.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Value attribut.
        /// </summary>
        public string Value { get; set; }
    }
}
