/*
 * Checks that VdfSerializer parses KeyValues text and binds it to typed classes and records. It
 * covers quoted and bare words, line comments, nested blocks, numbered keys gathered into
 * dictionaries and case-insensitive lookup. It also checks that parse errors give a message naming
 * the line.
 */
using SourceUtils.Data.Generic;
using SourceUtils.Data.Records;
using SourceUtils.Serializer;

namespace SourceUtils.Tests;

public class VdfSerializerTests
{
    /// <summary>
    /// Holds several pairs on one line, trailing // comments that the parser has to skip, and a
    /// nested vertical-sections block.
    /// </summary>
    private const string Overview = """
        // radar overview
        "de_test"
        {
            "pos_x"     "-2400.5"   // left edge
            "pos_y"     "3200"
            "scale"     "4.5"
            "CTSpawn_x" "0.6"   "CTSpawn_y" "0.2"
            "TSpawn_x"  "0.4"   "TSpawn_y"  "0.9"
            "bombA_x"   "0.7"   "bombA_y"   "0.3"
            "bombB_x"   "0.1"   "bombB_y"   "0.8"
            "Hostage1_x" "0.5"  "Hostage1_y" "0.25"
            "verticalsections"
            {
                "default" { "AltitudeMax" "10000" "AltitudeMin" "-100" }
                "lower"   { "AltitudeMax" "-100"  "AltitudeMin" "-9000" }
            }
        }
        """;

    [Fact]
    public void BindsAnOverviewFile()
    {
        var overview = VdfSerializer.Deserialize(Overview).SerializeTo<OverviewDescription>()!;

        // The root key becomes MapName, and Zoom is null because the text has no such key.
        Assert.Equal(("de_test", -2400.5, 3200d, 4.5, null), (overview.MapName, overview.PosX, overview.PosY, overview.Scale, overview.Zoom));
        Assert.Equal((0.1, 0.8), (overview.BombBX, overview.BombBY));
        // Hostage1_x lands in HostagesX under key 1 and keeps its text "0.5" unconverted.
        Assert.Equal(KeyValuePair.Create(1, "0.5"), Assert.Single(overview.HostagesX));
        Assert.Equal("0.25", overview.HostagesY[1]);
        Assert.Equal((10000d, -100d), (overview.Default.AltitudeMax, overview.Default.AltitudeMin));
        Assert.Equal(-9000d, overview.Lower.AltitudeMin);
    }

    [Fact]
    public void BindsARecordAndRequiresItsKeys()
    {
        // Record binding requires every key, so removing bombB_y makes it throw.
        var defuse = VdfSerializer.Deserialize(Overview).SerializeToRecord<DefuseOverviewDescription>()!;

        Assert.Equal(("de_test", 0.8, -9000d), (defuse.MapName, defuse.BombBY, defuse.Lower.AltitudeMin));
        var missing = VdfSerializer.Deserialize(Overview.Replace("\"bombB_y\"   \"0.8\"", ""));
        Assert.Throws<VdfSerializerException>(() => missing.SerializeToRecord<DefuseOverviewDescription>());
    }

    [Fact]
    public void BindsAWeaponScriptWrittenInBareWords()
    {
        // Unquoted tokens bind like quoted ones, and weapon and weapon_s map to Weapon and
        // WeaponS.
        var weapon = VdfSerializer.Deserialize("""
            WeaponData
            {
                WeaponPrice 2700
                TextureData
                {
                    weapon { font CSweaponsSmall character W }
                    "weapon_s" { "font" "CSweapons" "character" "W" }
                }
            }
            """).SerializeTo<WeaponData>()!;

        Assert.Equal(2700, weapon.WeaponPrice);
        Assert.Equal(("CSweaponsSmall", "W"), (weapon.Weapon.Font, weapon.Weapon.Character));
        Assert.Equal("CSweapons", weapon.WeaponS.Font);
    }

    [Fact]
    public void IgnoreCaseFindsAKeyWrittenInOtherCase()
    {
        var data = VdfSerializer.Deserialize("\"de_x\" { \"POS_X\" \"5\" }");

        // By default keys match only in the same case, so POS_X leaves PosX null until IgnoreCase
        // is set.
        Assert.Null(data.SerializeTo<OverviewDescription>()!.PosX);
        Assert.Equal(5, data.SerializeTo<OverviewDescription>(new VdfSerializerOptions { IgnoreCase = true })!.PosX);
    }

    [Theory]
    [InlineData("\"a\"\n{\n\"b\" \"c\n}", "Quoted string not closed in line 3")]
    [InlineData("\"a\" { \"b\" \"c\" }\n}", "Unmatched bracket in line 2")]
    [InlineData("\"a\" {\n\"b\" \"c\"", "Unmatched bracket in line 2")]
    [InlineData("\"a\" { { } }", "Block without a key in line 1")]
    [InlineData("\"a\" { \"b\" }", "Key without a value or block in line 1")]
    [InlineData("\"a\"", "Key without a value or block in line 1")]
    [InlineData("a { b ab\"c\" }", "Invalid character '\"' inside an unquoted word in line 1")]
    public void MalformedTextGivesTheParsersMessageWithTheLine(string text, string message)
    {
        Assert.Equal(message, Assert.Throws<VdfSerializerException>(() => VdfSerializer.Deserialize(text)).Message);
    }
}
