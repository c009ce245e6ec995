/*
 * Checks a password against a least length and a count of character classes it draws on, throwing
 * an InformationException that states the rule when either falls short.
 */
using System.Linq;
using EvneNo.Console.Security;

namespace EvneNo.Security
{
    /// <summary>
    /// A password rule: a least length, and characters of at least <c>requiredClasses</c> of the
    /// given character classes.
    /// </summary>
    public class PasswordStrengthValidator
    {
        readonly int minLength;
        /// <summary>
        /// With 0, any password of the least length passes, since the class count is never below
        /// zero.
        /// </summary>
        readonly int requiredClasses;
        readonly CharacterClass[] classes;

        public PasswordStrengthValidator(int minLength, int requiredClasses = 0, params CharacterClass[] classes)
        {
            this.minLength = minLength;
            this.requiredClasses = requiredClasses;
            this.classes = classes;
        }

        /// <summary>Throws an InformationException that tells the rule when the password breaks it.</summary>
        public void Validate(string password)
        {
            // A null password is checked as empty, so it fails any least length above zero.
            password = password ?? string.Empty;
            // Example: "abc1" with Letter and Digit and requiredClasses 2 finds both classes and
            // passes when minLength is at most 4.
            if (password.Length < minLength || classes.Count(c => password.Any(ch => IsOf(c, ch))) < requiredClasses)
            {
                throw new InformationException(requiredClasses == 0
                    ? string.Format("The password must be at least {0} characters long.", minLength)
                    : string.Format("The password must be at least {0} characters long and contain characters of at least {1} of these kinds: {2}.",
                        minLength, requiredClasses, string.Join(", ", classes)));
            }
        }

        static bool IsOf(CharacterClass characterClass, char ch)
        {
            switch (characterClass)
            {
                case CharacterClass.Letter: return char.IsLetter(ch);
                // Digits, punctuation and spaces all count here.
                case CharacterClass.NonLetter: return !char.IsLetter(ch);
                case CharacterClass.LowercaseLetter: return char.IsLower(ch);
                case CharacterClass.UppercaseLetter: return char.IsUpper(ch);
                case CharacterClass.Digit: return char.IsDigit(ch);
                // Any other class counts characters that are neither letters nor digits.
                default: return !char.IsLetterOrDigit(ch);
            }
        }
    }
}
