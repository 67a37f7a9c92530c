/*
 * An Entity Framework Core migration that adds a nullable account_comment column of up to 100
 * characters to the batch inquiry item table. Down drops that column again. Up and Down are
 * inverses, so applying and then reverting leaves the schema as before, but the stored comments
 * are lost. BuildTargetModel records the whole two-table model as it stands once this migration is
 * applied.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace App.IbanInquiry.Iban.Entities.Migrations
{
    /// <summary>
    /// The DbContext attribute binds the migration to BatchIbanInquiryDbContext. The Migration
    /// attribute gives the ID that EF Core orders migrations by and writes to its history table
    /// when the migration is applied.
    /// </summary>
    [DbContext(typeof(BatchIbanInquiryDbContext))]
    [Migration("20230830191321_AccountComment")]
    public class AccountComment : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable, so existing rows get NULL and need no default value. The
            // utf8mb4 character set annotation lets the column hold any Unicode text, including
            // multi-byte scripts.
            migrationBuilder.AddColumn<string>(
                name: "account_comment",
                table: "batch_iban_inquiry_request_items",
                type: "varchar(100)",
                maxLength: 100,
                nullable: true)
                .Annotation("MySql:CharSet", "utf8mb4");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column deletes every stored account comment, and running Up again
            // restores only an empty column.
            migrationBuilder.DropColumn(
                name: "account_comment",
                table: "batch_iban_inquiry_request_items");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // MySQL caps identifier names at 64 characters, and this annotation tells EF Core to
            // shorten any longer generated key and index names to fit.
            modelBuilder
                .HasAnnotation("ProductVersion", "7.0.2")
                .HasAnnotation("Relational:MaxIdentifierLength", 64);

            modelBuilder.Entity("Api.App.Services.BatchIbanInquiryRequestEntity", b =>
                {
                    // Guid keys are stored as 36-character hyphenated text and are generated by EF
                    // Core when an entity is added, not by the database.
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("char(36)")
                        .HasColumnName("id");

                    b.Property<string>("BatchJobId")
                        .HasMaxLength(50)
                        .HasColumnType("varchar(50)")
                        .HasColumnName("batch_job_id");

                    b.Property<string>("ClientId")
                        .IsRequired()
                        .HasMaxLength(40)
                        .HasColumnType("varchar(40)")
                        .HasColumnName("client_id");

                    // CompletionDateTime is nullable, unlike CreationDateTime, so a row can exist
                    // without it. The datetime(6) type keeps microsecond precision.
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

                    b.Property<int>("ProcessedCount")
                        .HasColumnType("int")
                        .HasColumnName("processed_count");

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

                    // The unique index stops two requests from sharing a BatchJobId. MySQL unique
                    // indexes allow several NULLs, so requests that have no job ID do not collide.
                    b.HasIndex(new[] { "BatchJobId" }, "UX_BatchId")
                        .IsUnique()
                        .HasDatabaseName("ix_batch_iban_inquiry_requests_batch_job_id");

                    // ClientId gets a non-unique index, so one client can own many requests and
                    // lookups by client avoid a full table scan.
                    b.HasIndex(new[] { "ClientId" }, "UX_ClientId")
                        .HasDatabaseName("ix_batch_iban_inquiry_requests_client_id");

                    b.ToTable("batch_iban_inquiry_requests", (string)null);
                });

            // Each item row holds one IBAN of a batch together with its inquiry result fields.
            // BatchId refers to a request row by value only, since no relationship is configured
            // in this model.
            modelBuilder.Entity("Api.App.Services.BatchIbanInquiryRequestItemEntity", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("char(36)")
                        .HasColumnName("id");

                    b.Property<string>("AccountComment")
                        .HasMaxLength(100)
                        .HasColumnType("varchar(100)")
                        .HasColumnName("account_comment");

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

                    b.Property<Guid>("BatchId")
                        .HasColumnType("char(36)")
                        .HasColumnName("batch_id");

                    b.Property<DateTime?>("CompletionDateTime")
                        .HasColumnType("datetime(6)")
                        .HasColumnName("completion_date_time");

                    b.Property<DateTime>("CreationDateTime")
                        .HasColumnType("datetime(6)")
                        .HasColumnName("creation_date_time");

                    // Description, PaymentNumber, ReasonCode and TrackingId have no maximum
                    // length, so they map to longtext and the database does not cap their size.
                    b.Property<string>("Description")
                        .HasColumnType("longtext")
                        .HasColumnName("description");

                    // Iban and Status are the only required text columns. They are NOT NULL, so
                    // inserting an item without either one fails.
                    b.Property<string>("Iban")
                        .IsRequired()
                        .HasMaxLength(36)
                        .HasColumnType("varchar(36)")
                        .HasColumnName("iban");

                    b.Property<bool?>("IsAccountActive")
                        .HasColumnType("tinyint(1)")
                        .HasColumnName("is_account_active");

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

                    // This index shares the model name UX_BatchId with the unique index on
                    // requests, which is allowed because index names are scoped to each entity.
                    // The two database names differ, and this index is non-unique so that many
                    // items can share one batch.
                    b.HasIndex(new[] { "BatchId" }, "UX_BatchId")
                        .HasDatabaseName("ix_batch_iban_inquiry_request_items_batch_id");

                    b.ToTable("batch_iban_inquiry_request_items", (string)null);
                });
#pragma warning restore 612, 618
        }
    }
}
