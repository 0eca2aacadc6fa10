namespace Elvavex.Services.CodeGenerator
{
    /// <summary>
    /// Schema checks run when a repository is first opened in the process.
    /// </summary>
    public interface ISchemaConfigureService
    {
        void Configure(string repositoryName);
    }
}
