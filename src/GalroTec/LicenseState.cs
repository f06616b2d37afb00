using System;

namespace GalroTec
{
    /// <summary>
    /// Estado interpretado da licenca, com mensagem para o usuario e dados do cliente.
    /// </summary>
    /// <param name="ok">Indica se a licenca libera o uso.</param>
    /// <param name="message">Mensagem descritiva do estado.</param>
    /// <param name="customer">Nome do cliente licenciado.</param>
    /// <param name="expires">Data de expiracao, quando conhecida.</param>
    /// <param name="grace">Indica se a licenca venceu e esta no prazo de tolerancia.</param>
    /// <param name="perpetual">Indica se a licenca e perpetua.</param>
    public sealed record LicenseState(
        bool ok,
        string message,
        string customer = "",
        DateTime? expires = null,
        bool grace = false,
        bool perpetual = false);
}
