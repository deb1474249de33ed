namespace Analysis.Interface;

/// <summary>
/// Marks a class that the DI scan registers as transient under the interfaces it implements.
/// </summary>
public interface ITransientDependency
{
}
