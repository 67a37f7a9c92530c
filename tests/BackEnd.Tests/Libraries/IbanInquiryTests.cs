/*
 * Tests IBAN inquiry batches through the shared LibraryFixture's BatchManager: adding a batch with
 * items, listing batches per client and overall, and listing a batch's items. A second part checks
 * the request validators, accepting a valid item and flagging each bad field by its indexed
 * property name.
 */
using App.IbanInquiry.Iban;
using App.IbanInquiry.Iban.Dto;
using Xunit;

namespace BackEnd.Tests.Libraries;

public class IbanInquiryTests(LibraryFixture fx) : IClassFixture<LibraryFixture>
{
    private const string Iban1 = "IR820540102680020817909002", Iban2 = "IR062960000000100324200001";

    [Fact]
    public async Task Batch_is_added_with_its_items_and_listed_per_client_and_per_batch()
    {
        var client = LibraryFixture.NewId();
        // AddBatch returns the new batch id as a string, which is parsed back to a Guid for
        // comparison.
        var id = Guid.Parse(await fx.Get<BatchManager>().AddBatch(client, "first",
            new IbansInquiryRequestDto { new() { DestinationIban = Iban1, Amount = 10, TrackingId = "t-1" }, new() { DestinationIban = Iban2 } }));
        var other = Guid.Parse(await fx.Get<BatchManager>().AddBatch(LibraryFixture.NewId(), "other", new IbansInquiryRequestDto { new() { DestinationIban = Iban1 } }));

        var batch = Assert.Single(await fx.Get<BatchManager>().GetClientBatchesAsQuery(client));
        // TotalCount equals the number of items, and a new batch starts as REGISTERED.
        Assert.Equal((id, 2, "REGISTERED", "first"), (batch.Id, batch.TotalCount, batch.StatusCode, batch.Description));
        var items = (await fx.Get<BatchManager>().GetBatchItemsAsQuery(id)).OrderBy(x => x.Iban).ToList();
        // Ordering by IBAN puts IR06 before IR82; amount and tracking id left unset stay null.
        Assert.Equal(new[] { (Iban2, (long?)null, (string)null), (Iban1, 10, "t-1") }, items.Select(x => (x.Iban, x.Amount, x.TrackingId)));
        Assert.Single(await fx.Get<BatchManager>().GetBatchItemsAsQuery(other));
        // GetBatchesAsQuery covers every client, so both new batches appear.
        Assert.Equal(2, (await fx.Get<BatchManager>().GetBatchesAsQuery()).Count(x => x.Id == id || x.Id == other));
    }

    [Fact]
    public void Validators_accept_a_valid_batch_and_refuse_each_bad_field()
    {
        var valid = new IbanInquiryRequestDto { DestinationIban = Iban1, Amount = 1, Description = "پرداخت حقوق - March", PaymentNumber = "12", ReasonCode = "SALA", TrackingId = "a-1" };
        Assert.True(new IbansInquiryRequestDtoValidator().Validate(new IbansInquiryRequestDto { valid }).IsValid);

        var bad = new IbansInquiryRequestDto
        {
            valid,
            new() { DestinationIban = "IR820540102680020817909003", Amount = 0, Description = "<b>x</b>", PaymentNumber = "1a", ReasonCode = "sala", TrackingId = "a 1" },
        };
        var errors = new IbansInquiryRequestDtoValidator().Validate(bad).Errors.Select(x => x.PropertyName).ToHashSet();
        // Errors are reported against the second item as x[1] followed by the property name, and
        // the valid first item adds none.
        Assert.Equal(new[] { "DestinationIban", "Amount", "Description", "PaymentNumber", "ReasonCode", "TrackingId" }.Select(x => "x[1]." + x).ToHashSet(), errors);
    }
}
