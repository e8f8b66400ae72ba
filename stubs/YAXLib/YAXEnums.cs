// Stand-in for the missing YAXLib library: only the members this program calls.
namespace YAXLib
{
    /// <summary>
    /// How a collection member is written.
    /// </summary>
    public enum YAXCollectionSerializationTypes
    {
        /// <summary>One child element per item inside the member's element.</summary>
        Recursive
    }

    /// <summary>
    /// Whether a dictionary key or value is written as an attribute of the pair element or as a child element.
    /// </summary>
    public enum YAXNodeTypes
    {
        Attribute,
        Element
    }

    /// <summary>
    /// How serious a problem found while reading is (a missing element, a value that does not parse).
    /// </summary>
    public enum YAXExceptionTypes
    {
        Ignore,
        Warning,
        Error
    }

    /// <summary>
    /// Which problems make <see cref="YAXSerializer.Deserialize"/> throw; the others are only listed in
    /// <see cref="YAXSerializer.ParsingErrors"/>.
    /// </summary>
    public enum YAXExceptionHandlingPolicies
    {
        ThrowWarningsAndErrors,
        ThrowErrorsOnly
    }
}
