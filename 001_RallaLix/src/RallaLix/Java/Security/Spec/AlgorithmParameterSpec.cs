namespace RallaLix.Java.Security.Spec;

/// <summary>
/// Port of marker interface java.security.spec.AlgorithmParameterSpec
/// </summary>
public interface AlgorithmParameterSpec
{
}
