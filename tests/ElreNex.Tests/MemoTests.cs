/*
 * Pins the exact text of the sales and purchase analysis memos: the header from
 * SalesTransactionMemo or PurchaseTransactionMemo, then the block each Add...AnalysisLine call
 * appends, spacing included. Expected strings use Environment.NewLine and the current culture's
 * short date, so they match on any machine.
 */
using System;
using System.Text;
using Xunit;

namespace ElreNex.Tests
{
    public class MemoTests
    {
        static readonly DateTime Date = new DateTime(2026, 1, 5);
        static readonly string NL = Environment.NewLine;

        [Fact]
        public void SalesMemoHasAHeaderAndOneBlockALine()
        {
            StringBuilder memo = OperaSalesFunctions.SalesTransactionMemo("I", "INV1", Date, "VAT", true, "PROJ", "JOB");
            memo.AddSalesAnalysisLine("SC1", 100m, "1", 20m, 2m, 50m, true, "4000", "CC1", "PROJ", "JOB", false, "Widgets");

            // With the nominal flag on and the twelfth argument false, each block is a blank line,
            // then the figures row with nominal, cost centre, project and job, then the comment
            // indented 20 spaces on a line of its own.
            Assert.Equal(
                $"Analysis of Invoice INV1                 Dated {Date:d}" + NL + NL +
                "Sales Code     Goods  <--- VAT --->       Qty        Cost  Nominal          PROJ      JOB" + NL +
                NL + "SC1           100.00  1       20.00      2.00       50.00  4000     CC1 PROJ      JOB" + NL +
                "                    Widgets" + NL,
                memo.ToString());
        }

        [Fact]
        public void SalesMemoLineWithoutNominalOrComment()
        {
            var memo = new StringBuilder();
            // With the nominal flag off, the row ends after the cost with one trailing space, and
            // a blank comment adds no further line.
            memo.AddSalesAnalysisLine("SC1", 1m, "1", 0m, 1m, 0m, false, "", "", "", "", true, " ");
            Assert.Equal(NL + "SC1             1.00  1        0.00      1.00        0.00 " + NL, memo.ToString());

            memo.Clear().AddSalesAnalysisLine("SC1", 1m, "1", 0m, 1m, 0m, true, "4000", "CC1", "", "", true, "c");
            // With both flags true, the comment follows a "Costing Analysis:" label instead of
            // standing alone.
            Assert.EndsWith(NL + "Costing Analysis:                        c" + NL, memo.ToString());
            // The append methods are extensions on StringBuilder and reject a null builder with
            // ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => ((StringBuilder)null).AddSalesAnalysisLine("", 0, "", 0, 0, 0, false, "", "", "", "", false, ""));
        }

        [Fact]
        public void PurchaseMemoHasAHeaderAndOneBlockALine()
        {
            StringBuilder memo = OperaPurchaseFunctions.PurchaseTransactionMemo("C", "PCN1", Date, "VAT", true, "PROJ", "JOB");
            memo.AddPurchaseAnalysisLine("SUP1", "Stationery", 100m, "1", 20m, 3m, true, "5000", "CC1", "PROJ", "JOB", true);

            // A type of "C" reads Cr.Note. With the nominal flag on, the purchase header ends in
            // two blank lines before the first block. The comment argument is empty, so the
            // Costing Analysis label is followed by spaces only.
            Assert.Equal(
                $"Analysis of Cr.Note PCN1                 Dated {Date:d}" + NL +
                "Supply" + new string(' ', 40) + "Goods  <--- VAT --->       Qty  Nominal      PROJ      JOB" + NL + NL +
                NL + "SUP1     Stationery                          100.00 1       20.00      3.00 5000     CC1 PROJ      JOB" + NL +
                "Costing Analysis:                        " + NL,
                memo.ToString());
        }

        [Fact]
        public void PurchaseMemoWithoutNominal()
        {
            StringBuilder memo = OperaPurchaseFunctions.PurchaseTransactionMemo("I", "P1", Date, "VAT", false, "", "");
            Assert.DoesNotContain("Nominal", memo.ToString());
            memo.Clear().AddPurchaseAnalysisLine("SUP1", "x", 1m, "1", 0m, 1m, false, "5000", "CC1", "", "", true);
            // Without the nominal flag, the given nominal and cost centre are left out of the row.
            Assert.Equal(NL + "SUP1     x                                     1.00 1        0.00      1.00" + NL, memo.ToString());
            Assert.Throws<ArgumentNullException>(() => ((StringBuilder)null).AddPurchaseAnalysisLine("", "", 0, "", 0, 0, false, "", "", "", "", false));
        }
    }
}
