/*
 * Holds EF Core's snapshot of the BatchIbanInquiryDbContext model, identical to the target model
 * in AccountComment. When a new migration is added, EF Core compares the code model with this
 * snapshot to generate the next Up and Down, and then rewrites this file. Editing it by hand
 * changes what later migrations contain, but the database itself is not touched until a migration
 * runs.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace App.IbanInquiry.Iban.Entities.Migrations
{
    /// <summary>
    /// The class is internal and is found through this attribute, so EF Core picks the snapshot
    /// that belongs to this context even when several contexts share an assembly.
    /// </summary>
    [DbContext(typeof(BatchIbanInquiryDbContext))]
    class BatchIbanInquiryDbContextModelSnapshot : ModelSnapshot
    {
        /// <summary>
        /// Only BuildModel is overridden. A snapshot has no Up or Down because it describes a
        /// state, not a change.
        /// </summary>
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "7.0.2")
                .HasAnnotation("Relational:MaxIdentifierLength", 64);

            modelBuilder.Entity("Api.App.Services.BatchIbanInquiryRequestEntity", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("char(36)")
                        .HasColumnName("id");

                    // BatchJobId is nullable text of up to 50 characters. Its uniqueness comes
                    // from the index further down, not from this property.
                    b.Property<string>("BatchJobId")
                        .HasMaxLength(50)
                        .HasColumnType("varchar(50)")
                        .HasColumnName("batch_job_id");

                    // IsRequired makes ClientId NOT NULL, so every request row names a client, and
                    // the varchar(40) type enforces the length cap.
                    b.Property<string>("ClientId")
                        .IsRequired()
                        .HasMaxLength(40)
                        .HasColumnType("varchar(40)")
                        .HasColumnName("client_id");

                    b.Property<DateTime?>("CompletionDateTime")
                        .HasColumnType("datetime(6)")
                        .HasColumnName("completion_date_time");

                    b.Property<DateTime>("CreationDateTime")
                        .HasColumnType("datetime(6)")
                        .HasColumnName("creation_date_time");

                    b.Property<string>("Description")
                        .HasMaxLength(100)
                        .HasColumnType("varchar(100)")
                        .HasColumnName("description");

                    b.Property<bool>("IsCompleted")
                        .HasColumnType("tinyint(1)")
                        .HasColumnName("is_completed");

                    // ProcessedCount and TotalCount are non-nullable ints, so a new row stores 0
                    // unless a value is set. The model adds no constraint that ties the two counts
                    // together.
                    b.Property<int>("ProcessedCount")
                        .HasColumnType("int")
                        .HasColumnName("processed_count");

                    // StatusCode and StatusTitle are both required, so every request row stores
                    // both a code and a title.
                    b.Property<string>("StatusCode")
                        .IsRequired()
                        .HasMaxLength(30)
                        .HasColumnType("varchar(30)")
                        .HasColumnName("status_code");

                    b.Property<string>("StatusTitle")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("varchar(50)")
                        .HasColumnName("status_title");

                    b.Property<int>("TotalCount")
                        .HasColumnType("int")
                        .HasColumnName("total_count");

                    b.HasKey("Id")
                        .HasName("pk_batch_iban_inquiry_requests");

                    // Because of this unique index, saving a second request with the same non-null
                    // BatchJobId fails with a duplicate-key error.
                    b.HasIndex(new[] { "BatchJobId" }, "UX_BatchId")
                        .IsUnique()
                        .HasDatabaseName("ix_batch_iban_inquiry_requests_batch_job_id");

                    b.HasIndex(new[] { "ClientId" }, "UX_ClientId")
                        .HasDatabaseName("ix_batch_iban_inquiry_requests_client_id");

                    b.ToTable("batch_iban_inquiry_requests", (string)null);
                });

            modelBuilder.Entity("Api.App.Services.BatchIbanInquiryRequestItemEntity", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("char(36)")
                        .HasColumnName("id");

                    // AccountComment is here because the AccountComment migration added it.
                    // Removing the property from the entity would make the next generated
                    // migration drop the column.
                    b.Property<string>("AccountComment")
                        .HasMaxLength(100)
                        .HasColumnType("varchar(100)")
                        .HasColumnName("account_comment");

                    // AccountNumber, AccountOwner and AccountStatus are nullable and
                    // length-capped, so an item can be stored before any account details are
                    // filled in.
                    b.Property<string>("AccountNumber")
                        .HasMaxLength(20)
                        .HasColumnType("varchar(20)")
                        .HasColumnName("account_number");

                    b.Property<string>("AccountOwner")
                        .HasMaxLength(200)
                        .HasColumnType("varchar(200)")
                        .HasColumnName("account_owner");

                    b.Property<string>("AccountStatus")
                        .HasMaxLength(150)
                        .HasColumnType("varchar(150)")
                        .HasColumnName("account_status");

                    b.Property<long?>("Amount")
                        .HasColumnType("bigint")
                        .HasColumnName("amount");

                    b.Property<string>("BankName")
                        .HasMaxLength(30)
                        .HasColumnType("varchar(30)")
                        .HasColumnName("bank_name");

                    // BatchId is a non-nullable Guid, so every item row carries a batch reference.
                    // It is indexed but is not declared as a foreign key.
                    b.Property<Guid>("BatchId")
                        .HasColumnType("char(36)")
                        .HasColumnName("batch_id");

                    b.Property<DateTime?>("CompletionDateTime")
                        .HasColumnType("datetime(6)")
                        .HasColumnName("completion_date_time");

                    b.Property<DateTime>("CreationDateTime")
                        .HasColumnType("datetime(6)")
                        .HasColumnName("creation_date_time");

                    // Unlike the 100-character Description on requests, the item Description has
                    // no length cap and is stored as longtext.
                    b.Property<string>("Description")
                        .HasColumnType("longtext")
                        .HasColumnName("description");

                    b.Property<string>("Iban")
                        .IsRequired()
                        .HasMaxLength(36)
                        .HasColumnType("varchar(36)")
                        .HasColumnName("iban");

                    b.Property<bool?>("IsAccountActive")
                        .HasColumnType("tinyint(1)")
                        .HasColumnName("is_account_active");

                    // JobId has the same 50-character size as BatchJobId on requests but no unique
                    // index, so items may repeat a job ID.
                    b.Property<string>("JobId")
                        .HasMaxLength(50)
                        .HasColumnType("varchar(50)")
                        .HasColumnName("job_id");

                    b.Property<string>("PaymentNumber")
                        .HasColumnType("longtext")
                        .HasColumnName("payment_number");

                    b.Property<string>("ReasonCode")
                        .HasColumnType("longtext")
                        .HasColumnName("reason_code");

                    b.Property<string>("Status")
                        .IsRequired()
                        .HasMaxLength(30)
                        .HasColumnType("varchar(30)")
                        .HasColumnName("status");

                    b.Property<string>("TrackingId")
                        .HasColumnType("longtext")
                        .HasColumnName("tracking_id");

                    b.HasKey("Id")
                        .HasName("pk_batch_iban_inquiry_request_items");

                    // Loading all items of one batch uses this index. It allows duplicates, one
                    // entry per item row.
                    b.HasIndex(new[] { "BatchId" }, "UX_BatchId")
                        .HasDatabaseName("ix_batch_iban_inquiry_request_items_batch_id");

                    b.ToTable("batch_iban_inquiry_request_items", (string)null);
                });
#pragma warning restore 612, 618
        }
    }
}
