/*
 * Fixes the order in which OrdemServicoBusiness.GetProximoStatus moves a service order on: the
 * request path from editing to delivery, and the return path from editing to processing.
 */
using OBLEVO.Data.Business;
using OBLEVO.Entities.Models;
using Xunit;
using Status = OBLEVO.Entities.Models.OrdemServico.StatusOrdemServicos;

namespace OBLEVO.Tests
{
    public class OrdemServicoFluxoTests
    {
        /// <summary>
        /// Each pair is one step, and chained they form the two paths.
        /// </summary>
        [Theory]
        [InlineData(Status.EmEdicao, Status.AguardandoConfirmacaoCliente)]
        [InlineData(Status.AguardandoConfirmacaoCliente, Status.EmAnalise)]
        [InlineData(Status.EmAnalise, Status.Separando)]
        [InlineData(Status.Separando, Status.Entregue)]
        [InlineData(Status.EmEdicaoDevolucao, Status.EntregueParaMantenedora)]
        [InlineData(Status.EntregueParaMantenedora, Status.AguardandoDevolucaoNaMantenedora)]
        [InlineData(Status.AguardandoDevolucaoNaMantenedora, Status.DevolvidoParaMantenedora)]
        [InlineData(Status.DevolvidoParaMantenedora, Status.ProcessadaDevolucao)]
        public void CadaStatusDoFluxoPassaAoSeguinte(Status atual, Status seguinte)
        {
            Assert.Equal(seguinte, OrdemServicoBusiness.GetProximoStatus(atual));
        }

        [Fact]
        public void FimDoFluxoNaoTemSeguinte()
        {
            // The last status of each path has no successor, and the test expects the enum's zero
            // value.
            Assert.Equal((Status)0, OrdemServicoBusiness.GetProximoStatus(Status.Entregue));
            Assert.Equal((Status)0, OrdemServicoBusiness.GetProximoStatus(Status.ProcessadaDevolucao));
        }
    }
}
