namespace EvneNo.Console.Security
{
    /// <summary>Types of character classes.</summary>
    public enum CharacterClass
    {
        /// <summary>Letter class.</summary>
        Letter,

        /// <summary>Non letter class.</summary>
        NonLetter,

        /// <summary>Lowercase letter class.</summary>
        LowercaseLetter,

        /// <summary>Uppercase letter class.</summary>
        UppercaseLetter,

        /// <summary>Digit class.</summary>
        Digit,

        /// <summary>Symbol class.</summary>
        Symbol
    }
}
