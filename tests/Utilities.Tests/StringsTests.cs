/*
 * Tests the string helpers: PasswordContainer round trips and clearing, generated password length
 * and characters, signing and verification with a primary and an optional secondary key, and plain
 * and gitignore-style wildcard matching.
 */
using System;
using System.Linq;
using System.Security;
using Obrotro.Xaxd.Utils.Strings;
using Xunit;

public class PasswordTests
{
    [Fact]
    public void PasswordContainer_RoundTripsThroughSecureStringAndClearsOnDispose()
    {
        // The '€' checks that characters outside ASCII survive the round trip.
        char[] secret = "s3cr€t!".ToCharArray();
        using (PasswordContainer container = new PasswordContainer(secret))
        using (SecureString secure = container.AsSecureString)
        using (PasswordContainer copy = PasswordContainer.FromSecureString(secure))
        {
            Assert.Equal("s3cr€t!", new string(copy.Password));
        }

        // Disposal zeroes the very array the caller passed in.
        Assert.All(secret, c => Assert.Equal('\0', c));
        // A null secure string gives a container whose Password is null.
        Assert.Null(PasswordContainer.FromSecureString(null).Password);
    }

    [Fact]
    public void GeneratePassword_GivesTheLengthAskedFromPrintableCharacters()
    {
        string password = Password.GeneratePassword(40);
        Assert.Equal(40, password.Length);
        // '!' through '~' is printable ASCII without the space.
        Assert.All(password, c => Assert.InRange(c, '!', '~'));
    }
}

public class StringSignUtilitiesTests
{
    /// <summary>
    /// Two 64-byte keys, the shortest length Sign accepts.
    /// </summary>
    private static readonly byte[] Primary = Enumerable.Repeat((byte)1, 64).ToArray();
    private static readonly byte[] Secondary = Enumerable.Repeat((byte)2, 64).ToArray();

    [Fact]
    public void Sign_IsVerifiedByEitherKeyAndNotForAnotherPayload()
    {
        string signature = StringSignUtilities.Sign(Secondary, "payload");
        // A signature made with the secondary key verifies when that key is offered, and
        // upper-casing it still verifies. Without the secondary key, or for another payload, it
        // fails.
        Assert.True(StringSignUtilities.VerifySignature(Primary, Secondary, "payload", signature.ToUpperInvariant()));
        Assert.False(StringSignUtilities.VerifySignature(Primary, null, "payload", signature));
        Assert.False(StringSignUtilities.VerifySignature(Primary, Secondary, "payload2", signature));
    }

    [Fact]
    public void SignSwapped_IsVerifiedOnlyAsSwapped()
    {
        // A swapped signature verifies only through the swapped verifier.
        string swapped = StringSignUtilities.SignSwapped(Primary, "payload");
        Assert.True(StringSignUtilities.VerifySignatureSwapped(Primary, null, "payload", swapped));
        Assert.False(StringSignUtilities.VerifySignature(Primary, null, "payload", swapped));
    }

    [Fact]
    public void Sign_RefusesKeysShorterThan64Bytes()
    {
        // A 63-byte key throws ArgumentOutOfRangeException; a null signature throws
        // ArgumentNullException.
        Assert.Throws<ArgumentOutOfRangeException>(() => StringSignUtilities.Sign(new byte[63], "payload"));
        Assert.Throws<ArgumentNullException>(() => StringSignUtilities.VerifySignature(Primary, Secondary, "payload", null));
    }
}

public class StringUtilitiesTests
{
    /// <summary>
    /// The whole input must match. Case is ignored unless asked for, '?' stands for exactly one
    /// character so "axlog" lacks the dot, and a leading "x-" defeats "report*".
    /// </summary>
    [Theory]
    [InlineData("Report-2024.TXT", "report-*.txt", false, true)]
    [InlineData("Report-2024.TXT", "report-*.txt", true, false)]
    [InlineData("axlog", "a?.log", true, false)]
    [InlineData("x-report.txt", "report*", true, false)]
    [InlineData("ABC", "abc", false, true)]
    public void WildcardMatch_MatchesTheWholeInput(string input, string wildcard, bool caseSensitive, bool expected)
    {
        Assert.Equal(expected, StringUtilities.WildcardMatch(input, wildcard, caseSensitive));
    }

    /// <summary>
    /// A pattern without a slash matches a final segment at any depth. A pattern with an inner
    /// slash is anchored at the root. A trailing slash matches only a folder with content below it.
    /// ** spans whole folders, not part of a name. '+' is literal. A later "!" pattern excludes
    /// again. A "#" line is a comment, and "\#" matches a literal '#'.
    /// </summary>
    [Theory]
    [InlineData("a/foo", new[] { "foo" }, true)]
    [InlineData("xfoo", new[] { "foo" }, false)]
    [InlineData("x/a/b", new[] { "a/b" }, false)]
    [InlineData("build", new[] { "build/" }, false)]
    [InlineData("src/build/x", new[] { "build/" }, true)]
    [InlineData("a/b/c.cs", new[] { "a/**/*.cs" }, true)]
    [InlineData("a/xb", new[] { "a/**/b" }, false)]
    [InlineData("c++/x", new[] { "c++/" }, true)]
    [InlineData("a.txt", new[] { "*.txt", "!a.txt" }, false)]
    [InlineData("a.txt", new[] { "# *.txt", "/" }, false)]
    [InlineData("#a", new[] { "\\#a" }, true)]
    public void GitWildcardMatch_FollowsGitIgnoreRules(string input, string[] patterns, bool expected)
    {
        Assert.Equal(expected, StringUtilities.GitWildcardMatch(input, patterns));
    }
}
