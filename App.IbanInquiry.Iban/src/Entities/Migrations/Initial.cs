/*
 * EF Core migration for BatchIbanInquiryDbContext on the MySQL provider. Up sets the database
 * character set, creates the request and item tables and adds three indexes. Down drops both
 * tables. BuildTargetModel records the model as it stands after this migration, and it must keep
 * agreeing with the columns Up creates. EF reads that snapshot when it scaffolds later migrations
 * such as AccountComment.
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
    /// Creates the batch and item tables; the account_comment column comes after, in the
    /// AccountComment migration.
    /// </summary>
    [DbContext(typeof(BatchIbanInquiryDbContext))]
    [Migration("20230830190000_Initial")]
    public class Initial : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The annotation sets utf8mb4 as the database's default character set, so tables and
            // columns without their own setting inherit it.
            migrationBuilder.AlterDatabase()
                .Annotation("MySql:CharSet", "utf8mb4");

            // Guid columns are stored as 36-character text with the ascii_general_ci collation.
            // The string columns repeat the utf8mb4 character set explicitly.
            migrationBuilder.CreateTable(
                name: "batch_iban_inquiry_request_items",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "char(36)", nullable: false, collation: "ascii_general_ci"),
                    batch_id = table.Column<Guid>(type: "char(36)", nullable: false, collation: "ascii_general_ci"),
                    job_id = table.Column<string>(type: "varchar(50)", maxLength: 50, nullable: true)
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    iban = table.Column<string>(type: "varchar(36)", maxLength: 36, nullable: false)
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    status = table.Column<string>(type: "varchar(30)", maxLength: 30, nullable: false)
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    description = table.Column<string>(type: "longtext", nullable: true)
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    payment_number = table.Column<string>(type: "longtext", nullable: true)
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    reason_code = table.Column<string>(type: "longtext", nullable: true)
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    tracking_id = table.Column<string>(type: "longtext", nullable: true)
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    creation_date_time = table.Column<DateTime>(type: "datetime(6)", nullable: false),
                    completion_date_time = table.Column<DateTime>(type: "datetime(6)", nullable: true),
                    account_owner = table.Column<string>(type: "varchar(200)", maxLength: 200, nullable: true)
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    account_status = table.Column<string>(type: "varchar(150)", maxLength: 150, nullable: true)
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    account_number = table.Column<string>(type: "varchar(20)", maxLength: 20, nullable: true)
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    bank_name = table.Column<string>(type: "varchar(30)", maxLength: 30, nullable: true)
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    is_account_active = table.Column<bool>(type: "tinyint(1)", nullable: true),
                    amount = table.Column<long>(type: "bigint", nullable: true)
                },
                constraints: table =>
                {
                    // The only key is id. batch_id links an item to its request by value alone,
                    // because no foreign-key constraint is created between the two tables.
                    table.PrimaryKey("pk_batch_iban_inquiry_request_items", x => x.id);
                })
                .Annotation("MySql:CharSet", "utf8mb4");

            // Each row holds one batch: its external batch_job_id, completion flag and status
            // fields, processed_count against total_count, and the owning client_id.
            migrationBuilder.CreateTable(
                name: "batch_iban_inquiry_requests",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "char(36)", nullable: false, collation: "ascii_general_ci"),
                    batch_job_id = table.Column<string>(type: "varchar(50)", maxLength: 50, nullable: true)
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    is_completed = table.Column<bool>(type: "tinyint(1)", nullable: false),
                    status_code = table.Column<string>(type: "varchar(30)", maxLength: 30, nullable: false)
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    status_title = table.Column<string>(type: "varchar(50)", maxLength: 50, nullable: false)
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    description = table.Column<string>(type: "varchar(100)", maxLength: 100, nullable: true)
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    creation_date_time = table.Column<DateTime>(type: "datetime(6)", nullable: false),
                    completion_date_time = table.Column<DateTime>(type: "datetime(6)", nullable: true),
                    total_count = table.Column<int>(type: "int", nullable: false),
                    processed_count = table.Column<int>(type: "int", nullable: false),
                    client_id = table.Column<string>(type: "varchar(40)", maxLength: 40, nullable: false)
                        .Annotation("MySql:CharSet", "utf8mb4")
                },
                constraints: table =>
                {
                    // The primary key is named explicitly, so it matches HasName in the snapshot
                    // below.
                    table.PrimaryKey("pk_batch_iban_inquiry_requests", x => x.id);
                })
                .Annotation("MySql:CharSet", "utf8mb4");

            // This non-unique index serves lookups of all the items of one batch by batch_id.
            migrationBuilder.CreateIndex(
                name: "ix_batch_iban_inquiry_request_items_batch_id",
                table: "batch_iban_inquiry_request_items",
                column: "batch_id");

            // The index is unique, but batch_job_id is nullable. MySQL and MariaDB let many rows
            // hold NULL in a unique index, so requests not yet given a job id do not clash.
            migrationBuilder.CreateIndex(
                name: "ix_batch_iban_inquiry_requests_batch_job_id",
                table: "batch_iban_inquiry_requests",
                column: "batch_job_id",
                unique: true);

            // Non-unique, because one client may own many batches.
            migrationBuilder.CreateIndex(
                name: "ix_batch_iban_inquiry_requests_client_id",
                table: "batch_iban_inquiry_requests",
                column: "client_id");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // No foreign key joins the two tables, so they can be dropped in either order.
            migrationBuilder.DropTable(
                name: "batch_iban_inquiry_request_items");

            migrationBuilder.DropTable(
                name: "batch_iban_inquiry_requests");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // The 64-character identifier limit matches MySQL. EF shortens any generated key or
            // index name that would go past it.
            modelBuilder
                .HasAnnotation("ProductVersion", "7.0.2")
                .HasAnnotation("Relational:MaxIdentifierLength", 64);

            // The snapshot names entities by CLR type name string, so it does not depend on the
            // entity classes compiling as they do now.
            modelBuilder.Entity("Api.App.Services.BatchIbanInquiryRequestEntity", b =>
                {
                    // ValueGeneratedOnAdd marks the Guid key as one EF fills in when a new entity
                    // is inserted without an id.
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("char(36)")
                        .HasColumnName("id");

                    b.Property<string>("BatchJobId")
                        .HasMaxLength(50)
                        .HasColumnType("varchar(50)")
                        .HasColumnName("batch_job_id");

                    // IsRequired matches client_id's nullable: false column. A null ClientId is
                    // rejected on save.
                    b.Property<string>("ClientId")
                        .IsRequired()
                        .HasMaxLength(40)
                        .HasColumnType("varchar(40)")
                        .HasColumnName("client_id");

                    // The nullable DateTime matches completion_date_time, which stays null until
                    // the batch completes.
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

                    // The non-nullable bool maps to tinyint(1), the provider's boolean column
                    // type.
                    b.Property<bool>("IsCompleted")
                        .HasColumnType("tinyint(1)")
                        .HasColumnName("is_completed");

                    b.Property<int>("ProcessedCount")
                        .HasColumnType("int")
                        .HasColumnName("processed_count");

                    // StatusCode and StatusTitle are required strings limited to 30 and 50
                    // characters. Longer values fail at the database.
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

                    // The key name repeats pk_batch_iban_inquiry_requests from Up, so the snapshot
                    // and the schema agree.
                    b.HasKey("Id")
                        .HasName("pk_batch_iban_inquiry_requests");

                    // "UX_BatchId" is only the model-side index name. HasDatabaseName gives the
                    // real index name, and IsUnique matches unique: true in Up.
                    b.HasIndex(new[] { "BatchJobId" }, "UX_BatchId")
                        .IsUnique()
                        .HasDatabaseName("ix_batch_iban_inquiry_requests_batch_job_id");

                    // This index is non-unique, like ix_batch_iban_inquiry_requests_client_id in
                    // Up.
                    b.HasIndex(new[] { "ClientId" }, "UX_ClientId")
                        .HasDatabaseName("ix_batch_iban_inquiry_requests_client_id");

                    // The null schema argument means the table gets no schema qualifier.
                    b.ToTable("batch_iban_inquiry_requests", (string)null);
                });

            // The item entity has no navigation to the request entity. BatchId is a plain Guid
            // property.
            modelBuilder.Entity("Api.App.Services.BatchIbanInquiryRequestItemEntity", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("char(36)")
                        .HasColumnName("id");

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

                    // Amount is a nullable long stored as bigint, so an item can have no amount.
                    b.Property<long?>("Amount")
                        .HasColumnType("bigint")
                        .HasColumnName("amount");

                    b.Property<string>("BankName")
                        .HasMaxLength(30)
                        .HasColumnType("varchar(30)")
                        .HasColumnName("bank_name");

                    // BatchId is required, yet no relationship is configured, so EF does not check
                    // that the batch exists.
                    b.Property<Guid>("BatchId")
                        .HasColumnType("char(36)")
                        .HasColumnName("batch_id");

                    b.Property<DateTime?>("CompletionDateTime")
                        .HasColumnType("datetime(6)")
                        .HasColumnName("completion_date_time");

                    b.Property<DateTime>("CreationDateTime")
                        .HasColumnType("datetime(6)")
                        .HasColumnName("creation_date_time");

                    // Description, PaymentNumber, ReasonCode and TrackingId are longtext with no
                    // maximum length.
                    b.Property<string>("Description")
                        .HasColumnType("longtext")
                        .HasColumnName("description");

                    // Iban is the only required text input on an item and is capped at 36
                    // characters.
                    b.Property<string>("Iban")
                        .IsRequired()
                        .HasMaxLength(36)
                        .HasColumnType("varchar(36)")
                        .HasColumnName("iban");

                    // The nullable bool allows three states: active, inactive, or not yet known.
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

                    // Status is required and capped at 30 characters, like StatusCode on the
                    // request.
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

                    // This model index name is also "UX_BatchId", which is allowed because index
                    // names are scoped to each entity type. This one is not unique.
                    b.HasIndex(new[] { "BatchId" }, "UX_BatchId")
                        .HasDatabaseName("ix_batch_iban_inquiry_request_items_batch_id");

                    // The table name must match the name CreateTable uses in Up.
                    b.ToTable("batch_iban_inquiry_request_items", (string)null);
                });
#pragma warning restore 612, 618
        }
    }
}
