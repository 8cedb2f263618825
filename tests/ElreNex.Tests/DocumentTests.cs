/*
 * Database-backed tests for the document helpers in Callarex and for the invoice-existence checks
 * on the sales and purchase ledgers. Each test seeds header or line rows through
 * OperaData.Execute, then queries by connection or transaction. Line rows carry document, status,
 * quantity, delivered and invoiced figures, and DocumentStatus derives a single letter from them.
 */
using System;
using Xunit;
using static ElreNex.Callarex;

namespace ElreNex.Tests
{
    public class DocumentTests
    {
        [Fact]
        public void DocExistsAndNextRecNo()
        {
            using (var data = new OperaData())
            {
                data.Execute("INSERT INTO ihead (ih_doc) VALUES (?)", "DOC1");
                Assert.True(DocExists("DOC1", data.Connection));
                Assert.False(DocExists("DOC2", data.Connection));
                Assert.Throws<ArgumentNullException>(() => DocExists(null, data.Connection));

                // With no lines the next record number is 1. Afterwards it is the highest it_recno
                // for the document plus one (4 + 1 = 5); DOC2's 9 is ignored.
                Assert.Equal(1, NextRecNo("DOC1", data.Connection));
                data.Execute("INSERT INTO itran (it_doc,it_recno) VALUES (?,?)", "DOC1", 1);
                data.Execute("INSERT INTO itran (it_doc,it_recno) VALUES (?,?)", "DOC1", 4);
                data.Execute("INSERT INTO itran (it_doc,it_recno) VALUES (?,?)", "DOC2", 9);
                Assert.Equal(5, NextRecNo("DOC1", data.Connection));
                using (var tran = data.Connection.BeginTransaction())
                {
                    Assert.True(DocExists("DOC1", tran));
                }
            }
        }

        [Theory]
        [InlineData("", 5, 0, "", 0, "", "O")]
        [InlineData("", 5, 2, "DN1", 0, "", "O")]
        [InlineData("", 5, 5, "DN1", 0, "", "D")]
        [InlineData("", 5, 0, "", 5, "INV1", "I")]
        [InlineData("SC1", 5, 0, "", 5, "", "I")]
        [InlineData("SC1", 5, 0, "", 0, "", "O")]
        public void DocumentStatusFromItsLines(string anal, int quan, int delivered, string delivery, int invoiced, string invoice, string expected)
        {
            using (var data = new OperaData())
            {
                data.Execute("INSERT INTO itran (it_doc,it_status,it_anal,it_quan,it_qtydelv,it_numdelv,it_qtyinv,it_numinv) VALUES (?,?,?,?,?,?,?,?)",
                             "DOC1", "A", anal, quan, delivered, delivery, invoiced, invoice);
                // The status C line is never delivered or invoiced, yet the result follows the A
                // line, so C lines are left out.
                data.Execute("INSERT INTO itran (it_doc,it_status,it_quan) VALUES (?,?,?)", "DOC1", "C", 9);
                using (var tran = data.Connection.BeginTransaction())
                {
                    Assert.Equal(expected, DocumentStatus("DOC1", tran));
                    // A document with no lines reports I.
                    Assert.Equal("I", DocumentStatus("DOC2", tran));
                }
            }
        }

        [Fact]
        public void InvoicesExistByAccountDateAndReference()
        {
            using (var data = new OperaData())
            {
                var date = new DateTime(2026, 1, 5);
                data.Execute("INSERT INTO stran (st_account,st_trdate,st_trref) VALUES (?,?,?)", "A001", date, "INV1");
                data.Execute("INSERT INTO ptran (pt_account,pt_trdate,pt_trref) VALUES (?,?,?)", "S001", date, "PINV1");

                // Account, date and reference must all match; changing any one of them gives
                // false.
                Assert.True(OperaSalesFunctions.SalesInvoiceExists("A001", date, "INV1", data.Connection));
                Assert.False(OperaSalesFunctions.SalesInvoiceExists("A001", date.AddDays(1), "INV1", data.Connection));
                Assert.False(OperaSalesFunctions.SalesInvoiceExists("A002", date, "INV1", data.Connection));
                Assert.True(OperaPurchaseFunctions.PurchaseInvoiceExists("S001", date, "PINV1", data.Connection));
                Assert.False(OperaPurchaseFunctions.PurchaseInvoiceExists("S001", date, "PINV2", data.Connection));
                using (var tran = data.Connection.BeginTransaction())
                {
                    Assert.True(OperaSalesFunctions.SalesInvoiceExists("A001", date, "INV1", tran));
                    Assert.True(OperaPurchaseFunctions.PurchaseInvoiceExists("S001", date, "PINV1", tran));
                }
            }
        }
    }
}
