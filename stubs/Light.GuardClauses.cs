// Stand-in for the Light.GuardClauses package, which no reachable registry serves: only the guard
// methods that the library calls. Each returns the value it checks and throws when its rule fails.
using Light.GuardClauses.Exceptions;

namespace Light.GuardClauses
{
    public static class Check
    {
        public static T MustNotBeNull<T>(this T? parameter, string? parameterName = null) where T : class
        {
            return parameter ?? throw new ArgumentNullGuardException(parameterName);
        }

        public static T MustNotBe<T>(this T parameter, T other) where T : IEquatable<T>
        {
            return parameter.Equals(other) ? throw new ArgumentException($"The value must not be {other}.") : parameter;
        }

        public static string MustNotBeNullOrEmpty(this string? parameter, string? parameterName = null, string? message = null)
        {
            if (parameter is null)
            {
                throw new ArgumentNullGuardException(parameterName, message);
            }

            return parameter.Length == 0 ? throw new ArgumentException(message ?? "The string must not be empty.", parameterName) : parameter;
        }

        public static T MustNotBeDefault<T>(this T? parameter) where T : class
        {
            return parameter ?? throw new ArgumentNullGuardException(null, "The value must not be the default value.");
        }
    }
}

namespace Light.GuardClauses.Exceptions
{
    /// <summary>
    /// Thrown when a guarded value is null.
    /// </summary>
    public class ArgumentNullGuardException : ArgumentNullException
    {
        public ArgumentNullGuardException(string? parameterName, string? message = null)
            : base(parameterName, message ?? "The value must not be null.")
        {
        }
    }
}
