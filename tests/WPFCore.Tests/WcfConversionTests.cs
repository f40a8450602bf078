/*
 * Checks how read results are converted into Wcf contract collections and back. Values go from the
 * framework collection to WcfItemValueResultCollection, through a DataContractSerializer round
 * trip in OverTheWire, and back to ItemValueResultCollection. Diagnostics are converted both ways
 * without being sent. The assertions cover values, units, bad status codes, diagnostic codes, text
 * and the inner diagnostic.
 */
using System.IO;
using System.Runtime.Serialization;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.DortaTro.WPFCore;
using Xunit;

namespace WPFCore.Tests
{
    /// <summary>
    /// What a remote read hands back: framework results turned into Wcf* contracts, sent, and
    /// turned back.
    /// </summary>
    public class WcfConversionTests
    {
        /// <summary>
        /// The serializer is built for the declared T with no known types, so T's contract alone
        /// must describe everything it holds.
        /// </summary>
        private static T OverTheWire<T>(T value)
        {
            var serializer = new DataContractSerializer(typeof(T));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, value);
            stream.Position = 0;
            return (T)serializer.ReadObject(stream);
        }

        [Fact]
        public void ReadResultsKeepValuesAndStatusesAcrossTheWireAndDiagnosticsInConversion()
        {
            var values = new ItemValueResultCollection();
            values.Add(new ItemValueResult("AlgorithmProgress") { Value = 42, Unit = "%" });
            // This result carries only a status code and no value, to check that a bad status
            // survives on its own.
            values.Add(new ItemValueResult("AbortCode", new StatusCode(unchecked((int)0x808A0000))));
            var diagnostics = new DiagnosticInfoCollection();
            // The constructor argument becomes the diagnostic's status code, as the later
            // assertion on Code shows. The inner diagnostic tests that the nested chain is copied.
            diagnostics.Add(new DiagnosticInfo(5100) { AdditionalInfo = "not connected", InnerDiagnosticInfo = new DiagnosticInfo(7) });

            WcfItemValueResultCollection wcfValues = OverTheWire(WcfItemValueResultCollection.CloneToWcfItemValueResultCollection(values));
            // Not sent here: under Mono a data contract naming a framework type fails to load the
            // framework assembly's ThemeInfo attribute (PresentationFramework).
            WcfDiagnosticInfoCollection wcfDiagnostics = WcfDiagnosticInfoCollection.CloneToWcfDiagnosticInfoCollection(diagnostics);

            ItemValueResultCollection back = wcfValues.CloneToItemValueCollection();
            Assert.True(back.HasValidValue("AlgorithmProgress"));
            Assert.Equal("%", back["AlgorithmProgress"].Unit);
            Assert.False(StatusCode.IsGood(back["AbortCode"].StatusCode));
            // The raw 32-bit code, high bit included, must come back unchanged, hence the
            // unchecked cast on both sides.
            Assert.Equal(unchecked((int)0x808A0000), back["AbortCode"].StatusCode.Code);

            DiagnosticInfoCollection diagnosticsBack = wcfDiagnostics.CloneToDiagnosticInfoCollection();
            Assert.Equal(5100, diagnosticsBack[0].StatusCode.Code);
            Assert.Equal("not connected", diagnosticsBack[0].AdditionalInfo);
            // The inner diagnostic and its code are carried through both conversions.
            Assert.Equal(7, diagnosticsBack[0].InnerDiagnosticInfo.StatusCode.Code);
        }
    }
}
