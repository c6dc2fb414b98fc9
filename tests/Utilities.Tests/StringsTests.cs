using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using Obrotro.Xaxd.Utils.Strings;
using Xunit;

public class PasswordTests
{
    [Fact]
    public void PasswordContainer_RoundTripsThroughSecureStringAndClearsOnDispose()
    {
        char[] secret = "s3cr€t!".ToCharArray();
        using (PasswordContainer container = new PasswordContainer(secret))
        using (SecureString secure = container.AsSecureString)
        using (PasswordContainer copy = PasswordContainer.FromSecureString(secure))
        {
            Assert.Equal("s3cr€t!", new string(copy.Password));
        }

        Assert.All(secret, c => Assert.Equal('\0', c));
        Assert.Null(PasswordContainer.FromSecureString(null).Password);
    }

    [Fact]
    public void GeneratePassword_GivesTheLengthAskedFromPrintableCharacters()
    {
        string password = Password.GeneratePassword(40);
        Assert.Equal(40, password.Length);
        Assert.All(password, c => Assert.InRange(c, '!', '~'));
        Assert.Equal("", Password.GeneratePassword(0));
    }
}

public class StringSignUtilitiesTests
{
    private static readonly byte[] Primary = Enumerable.Repeat((byte)1, 64).ToArray();
    private static readonly byte[] Secondary = Enumerable.Repeat((byte)2, 64).ToArray();

    [Fact]
    public void Sign_IsVerifiedByEitherKeyAndNotForAnotherPayload()
    {
        string signature = StringSignUtilities.Sign(Secondary, "payload");
        Assert.Equal(64, signature.Length);
        Assert.True(StringSignUtilities.VerifySignature(Primary, Secondary, "payload", signature.ToUpperInvariant()));
        Assert.False(StringSignUtilities.VerifySignature(Primary, null, "payload", signature));
        Assert.False(StringSignUtilities.VerifySignature(Primary, Secondary, "payload2", signature));
    }

    [Fact]
    public void SignSwapped_IsVerifiedOnlyAsSwapped()
    {
        string swapped = StringSignUtilities.SignSwapped(Primary, "payload");
        Assert.True(StringSignUtilities.VerifySignatureSwapped(Primary, null, "payload", swapped));
        Assert.False(StringSignUtilities.VerifySignature(Primary, null, "payload", swapped));
    }

    [Fact]
    public void Sign_RefusesKeysShorterThan64Bytes()
    {
        Assert.Throws<ArgumentOutOfRangeException>(() => StringSignUtilities.Sign(new byte[63], "payload"));
        Assert.Throws<ArgumentNullException>(() => StringSignUtilities.VerifySignature(Primary, Secondary, "payload", null));
    }
}

public class StringUtilitiesTests
{
    [Theory]
    [InlineData("Report-2024.TXT", "report-*.txt", false, true)]
    [InlineData("Report-2024.TXT", "report-*.txt", true, false)]
    [InlineData("a1.log", "a?.log", true, true)]
    [InlineData("axlog", "a?.log", true, false)]
    [InlineData("x-report.txt", "report*", true, false)]
    [InlineData("ABC", "abc", false, true)]
    public void WildcardMatch_MatchesTheWholeInput(string input, string wildcard, bool caseSensitive, bool expected)
    {
        Assert.Equal(expected, StringUtilities.WildcardMatch(input, wildcard, caseSensitive));
    }

    [Theory]
    [InlineData("a/foo", new[] { "foo" }, true)]
    [InlineData("xfoo", new[] { "foo" }, false)]
    [InlineData("foo/bar/baz", new[] { "foo" }, true)]
    [InlineData("x/a/b", new[] { "a/b" }, false)]
    [InlineData("build", new[] { "build/" }, false)]
    [InlineData("src/build/x", new[] { "build/" }, true)]
    [InlineData("a/b/c.cs", new[] { "a/**/*.cs" }, true)]
    [InlineData("c++/x", new[] { "c++/" }, true)]
    [InlineData("a.txt", new[] { "*.txt", "!a.txt" }, false)]
    [InlineData("a.txt", new[] { "# *.txt", "/" }, false)]
    [InlineData("#a", new[] { "\\#a" }, true)]
    public void GitWildcardMatch_FollowsGitIgnoreRules(string input, string[] patterns, bool expected)
    {
        Assert.Equal(expected, StringUtilities.GitWildcardMatch(input, patterns));
    }

    [Fact]
    public void Hex_RendersBytesAndNibbles()
    {
        Assert.Equal("ab01", StringUtilities.HexStringFromBytes(new byte[] { 0xAB, 0x01 }));
        Assert.Equal("ba10", StringUtilities.HexStringFromBytesSwapped(new byte[] { 0xAB, 0x01 }));
        Assert.Equal('b', StringUtilities.GetHexValue(11));
        Assert.Throws<ArgumentOutOfRangeException>(() => StringUtilities.GetHexValue(16));
    }

    [Theory]
    [InlineData("250ms", 250)]
    [InlineData(" 5m ", 300000)]
    [InlineData("2h", 7200000)]
    [InlineData("1d", 86400000)]
    public void ToTimeSpan_ReadsOneUnit(string text, long milliseconds)
    {
        Assert.Equal(TimeSpan.FromMilliseconds(milliseconds), StringUtilities.ToTimeSpan(text));
    }

    [Fact]
    public void ToTimeSpan_RefusesFractionsAndBlanks()
    {
        Assert.Throws<NotSupportedException>(() => StringUtilities.ToTimeSpan("1.5h"));
        Assert.Throws<ArgumentNullException>(() => StringUtilities.ToTimeSpan(""));
    }
}

public class StringExtensionMethodsTests
{
    [Fact]
    public void SecureString_RoundTrips()
    {
        Assert.Equal("pa$$", "pa$$".ToSecureString().ToManagedString());
        Assert.True("x".ToSecureString().IsReadOnly());
    }

    [Fact]
    public void HashesAndBase64_EncodeUtf8ByDefault()
    {
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", "abc".Md5());
        Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", "abc".Sha1());
        Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", "abc".Sha256());
        Assert.StartsWith("ddaf35a193617aba", "abc".Sha512());
        Assert.Equal("QQ==", "A".Base64());
        Assert.Equal("QQA=", "A".Base64(Encoding.Unicode));
    }

    [Fact]
    public void ComparisonAwareSearchAndReplace()
    {
        Assert.Equal(1, "xA".IndexOf('a', StringComparison.OrdinalIgnoreCase));
        Assert.True("Hello".Contains("hell", StringComparison.OrdinalIgnoreCase));
        Assert.Equal("bye bye (1)", "Hello hello (1)".Replace("HELLO", "bye", StringComparison.OrdinalIgnoreCase));
        Assert.Equal("Hello bye", "Hello hello".Replace("hello", "bye", StringComparison.Ordinal));
        Assert.Equal("a-c-b", "a-b-b".ReplaceFirst("b", "c", StringComparison.Ordinal));
    }

    [Fact]
    public void ToEnum_ParsesNamesAndFallsBack()
    {
        Assert.Equal(DayOfWeek.Friday, "friday".ToEnum<DayOfWeek>());
        Assert.Equal(DayOfWeek.Monday, "someday".ToEnum<DayOfWeek>(DayOfWeek.Monday));
    }

    [Fact]
    public void ToStream_WritesUtf8WithoutMarkFromTheStart()
    {
        using (StreamReader reader = new StreamReader("é".ToStream()))
        {
            Assert.Equal(2, reader.BaseStream.Length);
            Assert.Equal("é", reader.ReadToEnd());
        }
    }

    [Theory]
    [InlineData("10k", 10240)]
    [InlineData("2g", 2147483648)]
    [InlineData("3t", 3298534883328)]
    public void ToByteValue_MultipliesByTheUnit(string text, long expected)
    {
        Assert.Equal(expected, text.ToByteValue());
    }

    [Theory]
    [InlineData("10")]
    [InlineData("10kb")]
    [InlineData(" 1k")]
    [InlineData("-1k")]
    [InlineData("1K")]
    public void ToByteValue_RefusesOtherForms(string text)
    {
        Assert.Throws<FormatException>(() => text.ToByteValue());
    }

    [Fact]
    public void ParseToTimeSpan_AddsUnitsAndNeedsAUnitAtTheEnd()
    {
        Assert.Equal(TimeSpan.FromSeconds(5400), "1h 30m".ParseToTimeSpan());
        Assert.Equal(TimeSpan.FromDays(8), "1w1d".ParseToTimeSpan());
        Assert.Throws<FormatException>(() => "90".ParseToTimeSpan());
        Assert.Throws<FormatException>(() => "m5".ParseToTimeSpan());
        Assert.Throws<FormatException>(() => "5x".ParseToTimeSpan());
    }

    [Fact]
    public void CaseConversions()
    {
        Assert.Equal("fooBarBaz", "Foo.bar baz".ToCamelCase());
        Assert.Equal("FooBar", "foo_bar".ToPascalCase());
        Assert.Equal("my__name", "My Name".ToSnakeCase());
        Assert.Equal("foo-bar", "foo_bar".ToKebabCase());
        Assert.Equal("Abc", "abc".UppercaseFirstLetter());
        Assert.Equal("aBC", "ABC".LowercaseFirstLetter());
    }

    [Fact]
    public void FormattingHelpers()
    {
        Assert.Equal("1,234.5 x", "{0:N1} {1}".FormatEx(1234.5, "x"));
        Assert.Equal("1 2 3 4", "{0} {1} {2} {3}".FormatEx(1, 2, 3, 4));
        Assert.Equal("abc...", "abcdef".FormatForTrace(3));
        Assert.Equal("a-b-c", "a---b-c".RemoveConsecutiveDuplicates(new[] { '-' }));
        Assert.Equal("Hi Ann, 3", "Hi {name}, {n}".ReplaceTokens(new System.Collections.Generic.Dictionary<string, string> { { "name", "Ann" }, { "n", "3" } }));
        Assert.Equal("a&lt;b&amp;", "a<b&".XmlEscape());
        Assert.Equal(new[] { "1", "" }, new object[] { 1, null }.ToStringArray());
    }

    [Theory]
    [InlineData("yes", true)]
    [InlineData(" True ", true)]
    [InlineData("N", false)]
    public void ToBool_ReadsTheKnownWords(string text, bool expected)
    {
        Assert.Equal(expected, text.ToBool());
    }

    [Fact]
    public void ToBool_RefusesOtherWords()
    {
        Assert.Throws<FormatException>(() => "maybe".ToBool());
    }
}
