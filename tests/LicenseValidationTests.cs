/*
 * Tests LicenseValidation with keys signed in memory, checked through Check against the pc-1
 * installation. It covers annual grace, perpetual keys, malformed or foreign tokens, each payload
 * error with its message, and how Activate trims, replaces and preserves the saved key.
 */
using System;
using System.IO;
using Xunit;

namespace GalroTec.Tests;

public class LicenseValidationTests
{
    /// <summary>
    /// These are two independent pairs, so a token signed by OtherKey must fail against Key's
    /// public key.
    /// </summary>
    private static readonly TestKey Key = new(), OtherKey = new();
    private static readonly DateTime Expiry = new(2024, 3, 10);
    /// <summary>
    /// The payload's PC-1 differs in case from the pc-1 that Check passes, yet it is expected to
    /// validate, so the id match ignores case.
    /// </summary>
    private const string Annual = """{"customer":"Acme","installationId":"PC-1","kind":"annual","expires":"2024-03-10"}""";
    private const string Perpetual = """{"customer":"Acme","installationId":"pc-1","kind":"perpetual"}""";

    private static LicenseState Check(string? token, DateTime today) =>
        LicenseValidation.Validate(token, Key.PublicPem, "pc-1", today);

    [Fact]
    public void AnnualKeyPassesFiveDaysOfGraceThenExpires()
    {
        var token = Key.Sign(Annual);
        // On the expiry day the key is plainly valid. Five days later it passes with grace set,
        // and on the sixth day it is refused with the date in dd/MM/yyyy.
        Assert.Equal(new LicenseState(true, "", "Acme", Expiry), Check(token, Expiry));
        Assert.Equal(new LicenseState(true, "", "Acme", Expiry, grace: true), Check(token, Expiry.AddDays(5)));
        Assert.Equal(new LicenseState(false, "Licença vencida em 10/03/2024.", "Acme", Expiry), Check(token, Expiry.AddDays(6)));
        // Dropping kind gives the same state as annual, so an absent kind is treated as annual.
        Assert.Equal(Check(token, Expiry), Check(Key.Sign(Annual.Replace("\"kind\":\"annual\",", "")), Expiry));
    }

    [Fact]
    public void PerpetualKeyPassesOnlyWithoutExpiry()
    {
        Assert.Equal(new LicenseState(true, "", "Acme", perpetual: true), Check(Key.Sign(Perpetual), Expiry));
        // An explicit null expires counts as no expiry; only a real date is refused.
        Assert.True(Check(Key.Sign(Perpetual.Replace("}", ",\"expires\":null}")), Expiry).ok);
        Assert.Equal(
            new LicenseState(false, "Licença definitiva não deve conter vencimento."),
            Check(Key.Sign(Perpetual.Replace("}", ",\"expires\":\"2030-01-01\"}")), Expiry));
    }

    [Fact]
    public void RefusesAMalformedTokenOrAnotherKeysSignature()
    {
        Assert.Equal("Formato de licença inválido.", Check(null, Expiry).message);
        // A third dot-separated part breaks the payload.signature shape.
        Assert.Equal("Formato de licença inválido.", Check(Key.Sign(Annual) + ".x", Expiry).message);
        Assert.Equal("A assinatura da licença é inválida.", Check(OtherKey.Sign(Annual), Expiry).message);
    }

    /// <summary>
    /// Each row is signed with the right key, so only the payload is wrong. Truncated JSON falls to
    /// the generic message.
    /// </summary>
    [Theory]
    [InlineData("""{"customer":" ","installationId":"pc-1"}""", "Cliente da licença inválido.")]
    [InlineData("""{"customer":"Acme","installationId":"pc-2"}""", "Esta licença pertence a outro computador.")]
    [InlineData("""{"customer":"Acme","installationId":"pc-1","kind":"trial"}""", "Modalidade da licença inválida.")]
    [InlineData("""{"customer":"Acme","installationId":"pc-1","expires":"10/03/2024"}""", "Data da licença inválida.")]
    [InlineData("""{"customer":"Acme","installationId":"pc-1","expires":"9999-12-31"}""", "Data da licença inválida.")]
    [InlineData("""{"customer":"Acme","installationId":"pc-1",""", "Não foi possível validar a licença.")]
    public void RefusesABadPayloadWithItsMessage(string json, string message) =>
        Assert.Equal(new LicenseState(false, message), Check(Key.Sign(json), Expiry));

    [Fact]
    public void ActivateStoresTheTrimmedKeyAndKeepsItWhenRefused()
    {
        var folder = TestKey.TempFolder();
        var path = Path.Combine(folder, "licenca.key");
        bool Activate(string token, string target, out LicenseState state) =>
            LicenseValidation.Activate(token, target, Key.PublicPem, "pc-1", Expiry, out state);

        // Surrounding whitespace is trimmed before the key is checked and saved.
        Assert.True(Activate(" " + Key.Sign(Annual) + "\n", path, out _));
        Assert.Equal(Key.Sign(Annual), File.ReadAllText(path));
        Assert.True(Activate(Key.Sign(Perpetual), path, out var state) && state.perpetual);
        Assert.Equal(Key.Sign(Perpetual), File.ReadAllText(path));

        Assert.False(Activate(OtherKey.Sign(Annual), path, out state));
        Assert.Equal("A assinatura da licença é inválida.", state.message);
        // A licence path that cannot be written, here a folder, fails the save and leaves no temp file.
        Assert.False(Activate(Key.Sign(Annual), Directory.CreateDirectory(Path.Combine(folder, "pasta")).FullName, out state));
        Assert.Equal("Não foi possível salvar a licença. A ativação anterior foi preservada.", state.message);
        Assert.Equal(Key.Sign(Perpetual), File.ReadAllText(path));
        Assert.Equal(new[] { path }, Directory.GetFiles(folder));
        Directory.Delete(folder, true);
    }
}
