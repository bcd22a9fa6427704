namespace Talnotix.Shared
{
    /// <summary>
    /// Texts of the common library's exceptions.
    /// </summary>
    public static class CommonResources
    {
        public static string Error_PathIsEmpty => "The path is empty.";

        public static string ExceptionTemplate_InvalidExpression => "The expression '{0}' is not a property path.";

        public static string Exception_Expression_ParameterNull => "The expression has no parameter.";

        public static string Exception_Expression_GetPropertyPathError => "The property path of the expression cannot be read.";
    }
}
