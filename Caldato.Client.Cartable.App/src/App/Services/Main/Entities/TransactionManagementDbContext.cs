/*
 * Maps a MySQL-style transaction database into an EF Core model, with five writable tables
 * (orders, order events, outbox rows, statement turnovers, transaction events) and five keyless
 * views that read combined or computed data. The options constructor takes the provider and
 * connection from the caller, because OnConfiguring adds nothing. OnModelCreating then ties each
 * CLR property to a column name, SQL type, length, character set and index. EF Core builds the
 * model from OnModelCreating once and caches it before the first query, so any change here affects
 * every query and save that goes through any context instance. Writes go only through the table
 * sets, because view-backed types have no key.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Caldato.Client.Cartable.App.App.Services.Main.Entities;

/// <summary>
/// The session type for both tables and views. Each DbSet property is virtual, so a derived type
/// can override it to return other sets without touching the mapping below.
/// </summary>
public class TransactionManagementDbContext : DbContext
{
    /// <summary>
    /// Creates a context with no options. OnConfiguring adds none either, so a context built this
    /// way has no database provider or connection of its own.
    /// </summary>
    public TransactionManagementDbContext()
    {
    }

    /// <summary>
    /// Takes options built by the caller, including the provider and connection string. The options
    /// are typed to this context, so options meant for another DbContext type cannot be passed in
    /// by mistake.
    /// </summary>
    public TransactionManagementDbContext(DbContextOptions<TransactionManagementDbContext> options)
        : base(options)
    {
    }

    /// <summary>
    /// The orders table. Its key is Id by EF Core convention, because OnModelCreating never calls
    /// HasKey for it.
    /// </summary>
    public virtual DbSet<Order> Orders { get; set; }

    public virtual DbSet<OrderEvent> OrderEvents { get; set; }

    /// <summary>
    /// The outbox table. Its rows carry one payment each, with a required order_id that points back
    /// to an order.
    /// </summary>
    public virtual DbSet<Outbox> Outboxes { get; set; }

    public virtual DbSet<StatementTurnover> StatementTurnovers { get; set; }

    public virtual DbSet<TransactionEvent> TransactionEvents { get; set; }

    /// <summary>
    /// This set and the other Vw sets below are keyless and mapped to views, so EF Core never
    /// tracks their rows and SaveChanges cannot insert, update or delete through them.
    /// </summary>
    public virtual DbSet<VwAccStatement> VwAccStatements { get; set; }

    public virtual DbSet<VwOrder> VwOrders { get; set; }

    public virtual DbSet<VwOrdersDetailsStat> VwOrdersDetailsStats { get; set; }

    public virtual DbSet<VwOrdersStat> VwOrdersStats { get; set; }

    public virtual DbSet<VwTransaction> VwTransactions { get; set; }

    /// <summary>
    /// The override is empty, so all configuration comes from the options passed to the
    /// constructor. An override that set a provider here would run on every context instance,
    /// including ones built from injected options.
    /// </summary>
    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
    }

    /// <summary>
    /// Called once when the model is built, not once per query. Each block below names the table or
    /// view, sets column names and SQL types, and for tables declares the named indexes that
    /// migrations would create.
    /// </summary>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Sets latin1 as the model-wide default character set and collation. Every table block
        // overrides this with utf8, and the view blocks set utf8 or utf8mb4 on each text column,
        // so no text column mapped here falls back to latin1.
        modelBuilder
            .HasCharSet("latin1")
            .UseCollation("latin1_swedish_ci");

        modelBuilder.Entity<Order>(entity =>
        {
            entity.ToTable("orders");

            // A table-level override, so the text columns of orders are utf8 and not the model
            // default of latin1. Columns added to this table later inherit utf8 without a
            // per-property call.
            entity.HasCharSet("utf8")
                .UseCollation("utf8_general_ci");

            // Each index is given an explicit name, so migrations produce these exact index names
            // and not EF Core's generated IX_ names. Renaming one here would make a migration drop
            // the index and create it again.
            entity.HasIndex(e => e.ClientId, "idx_client");

            entity.HasIndex(e => e.DestinationIban, "idx_dest");

            entity.HasIndex(e => e.Id, "idx_id");

            entity.HasIndex(e => e.SourceIban, "idx_source");

            entity.HasIndex(e => e.StatusId, "idx_status");

            // A string key of at most 40 characters, mapped to column id. Outbox.OrderId and
            // VwOrdersDetailsStat.OrderId use the same 40-character length, so ids copied between
            // them fit without truncation.
            entity.Property(e => e.Id)
                .HasMaxLength(40)
                .HasColumnName("id");
            // int(11) is MySQL's signed 32-bit INT, and the 11 is only a display width. Counts and
            // wages mapped this way top out at 2,147,483,647, while Wage and TariffWage below use
            // 64-bit bigint(20).
            entity.Property(e => e.AchTrxCount)
                .HasColumnType("int(11)")
                .HasColumnName("ach_trx_count");
            entity.Property(e => e.AchWage)
                .HasColumnType("int(11)")
                .HasColumnName("ach_wage");
            // Only precision 18 is given and no scale is set here, so how many fractional digits
            // the column keeps depends on the provider's default for a missing scale.
            entity.Property(e => e.Amount)
                .HasPrecision(18)
                .HasColumnName("amount");
            // A single text column of up to 2000 characters. Any list of users is packed into one
            // string, and the format is decided by code that writes it, not by this mapping.
            entity.Property(e => e.AssignedUsers)
                .HasMaxLength(2000)
                .HasColumnName("assigned_users");
            entity.Property(e => e.ClientId)
                .HasMaxLength(100)
                .HasColumnName("client_id");
            entity.Property(e => e.Description)
                .HasMaxLength(400)
                .HasColumnName("description");
            entity.Property(e => e.DestinationIban)
                .HasMaxLength(50)
                .HasColumnName("destination_iban");
            entity.Property(e => e.Device)
                .HasMaxLength(10)
                .HasColumnName("device");
            // Up to 4000 characters of result text. A longer value would fail or be cut off by the
            // database, depending on its SQL mode, when the row is saved.
            entity.Property(e => e.ExecutionResult)
                .HasMaxLength(4000)
                .HasColumnName("execution_result");
            entity.Property(e => e.KartableId)
                .HasColumnType("int(11)")
                .HasColumnName("kartable_id");
            entity.Property(e => e.Name)
                .HasMaxLength(255)
                .HasColumnName("name");
            entity.Property(e => e.NormalTrxCount)
                .HasColumnType("int(11)")
                .HasColumnName("normal_trx_count");
            entity.Property(e => e.NormalWage)
                .HasColumnType("int(11)")
                .HasColumnName("normal_wage");
            entity.Property(e => e.NumberOfTransactions)
                .HasColumnType("int(11)")
                .HasColumnName("number_of_transactions");
            entity.Property(e => e.ReferenceNumber)
                .HasMaxLength(50)
                .HasColumnName("reference_number");
            // Stored here as a 64-bit integer. VW_ORDERS exposes a column with the same name as
            // datetime(4), so code reading the view gets a date-time, while code reading this
            // table gets a number.
            entity.Property(e => e.RegistrationTime)
                .HasColumnType("bigint(20)")
                .HasColumnName("registration_time");
            entity.Property(e => e.RtgsTrxCount)
                .HasColumnType("int(11)")
                .HasColumnName("rtgs_trx_count");
            entity.Property(e => e.RtgsWage)
                .HasColumnType("int(11)")
                .HasColumnName("rtgs_wage");
            entity.Property(e => e.SourceIban)
                .HasMaxLength(50)
                .HasColumnName("source_iban");
            entity.Property(e => e.StatusId)
                .HasColumnType("int(11)")
                .HasColumnName("status_id");
            entity.Property(e => e.TariffWage)
                .HasColumnType("bigint(20)")
                .HasColumnName("tariff_wage");
            // Also a bigint(20) number in this table, while VwOrder.Timestamp and
            // VwTransaction.Timestamp map to datetime(4). Comparing values across the two needs a
            // conversion.
            entity.Property(e => e.Timestamp)
                .HasColumnType("bigint(20)")
                .HasColumnName("timestamp");
            entity.Property(e => e.TrackingId)
                .HasMaxLength(40)
                .HasColumnName("tracking_id");
            entity.Property(e => e.Wage)
                .HasColumnType("bigint(20)")
                .HasColumnName("wage");
        });

        // Order events: a log of events tied to an order through reference_id. Unlike orders, the
        // table has no index on its own id beyond the key.
        modelBuilder.Entity<OrderEvent>(entity =>
        {
            entity.ToTable("order_events");

            entity.HasCharSet("utf8")
                .UseCollation("utf8_general_ci");

            entity.HasIndex(e => e.ReferenceId, "IDX_ref");

            // No HasColumnName call, so the column keeps the property name Id. Every other column
            // in this table has a snake_case name.
            entity.Property(e => e.Id).HasMaxLength(50);
            entity.Property(e => e.Appendix)
                .HasMaxLength(2000)
                .HasColumnName("appendix");
            // Event data and appendix each hold up to 2000 characters. Longer payloads do not fit,
            // so callers that serialize large objects into these columns must keep them under that
            // size.
            entity.Property(e => e.EventData)
                .HasMaxLength(2000)
                .HasColumnName("event_data");
            entity.Property(e => e.EventMessage)
                .HasMaxLength(255)
                .HasColumnName("event_message");
            // Event time is a 64-bit integer and not a datetime, which matches the integer
            // registration_time and timestamp in orders.
            entity.Property(e => e.EventTime)
                .HasColumnType("bigint(20)")
                .HasColumnName("event_time");
            entity.Property(e => e.EventType)
                .HasMaxLength(100)
                .HasColumnName("event_type");
            entity.Property(e => e.Handler)
                .HasMaxLength(255)
                .HasColumnName("handler");
            entity.Property(e => e.ReferenceId)
                .HasMaxLength(50)
                .HasColumnName("reference_id");
        });

        // Outbox rows describe one payment each, linked to an order by order_id and indexed on
        // order, client, both IBANs and status for lookups.
        modelBuilder.Entity<Outbox>(entity =>
        {
            entity.ToTable("outbox");

            entity.HasCharSet("utf8")
                .UseCollation("utf8_general_ci");

            entity.HasIndex(e => e.OrderId, "IDX_ORDERID");

            entity.HasIndex(e => e.ClientId, "idx_clientId");

            entity.HasIndex(e => e.DestinationIban, "idx_dest");

            entity.HasIndex(e => e.SourceIban, "idx_source");

            entity.HasIndex(e => e.Status, "idx_status");

            // Outbox ids are at most 30 characters, shorter than the 40 used for order ids, so an
            // order id cannot be reused as an outbox id unless it fits in 30.
            entity.Property(e => e.Id)
                .HasMaxLength(30)
                .HasColumnName("id");
            entity.Property(e => e.Amount)
                .HasPrecision(18)
                .HasColumnName("amount");
            entity.Property(e => e.ClientId)
                .HasMaxLength(50)
                .HasColumnName("client_id");
            entity.Property(e => e.Description)
                .HasMaxLength(300)
                .HasColumnName("description");
            // IsRequired makes the column NOT NULL and makes EF Core treat the property as
            // required when saving. A null value for any required column here fails at
            // SaveChanges, not when the object is built.
            entity.Property(e => e.DestinationAccountOwner)
                .IsRequired()
                .HasMaxLength(100)
                .HasColumnName("destination_account_owner");
            entity.Property(e => e.DestinationIban)
                .IsRequired()
                .HasMaxLength(30)
                .HasColumnName("destination_iban");
            // No column type is set, so the SQL type comes from the provider's default for the
            // property's CLR type. VW_TRANSACTIONS exposes a column with the same name as int(4).
            entity.Property(e => e.IsSucceed).HasColumnName("is_succeed");
            // A datetime column, unlike the bigint timestamp further down in this table, so the
            // one outbox row holds time in two forms.
            entity.Property(e => e.LastUpdate)
                .HasColumnType("datetime")
                .HasColumnName("last_update");
            entity.Property(e => e.Message)
                .HasMaxLength(1000)
                .HasColumnName("message");
            entity.Property(e => e.OrderId)
                .IsRequired()
                .HasMaxLength(40)
                .HasColumnName("order_id");
            entity.Property(e => e.PaymentNumber)
                .HasMaxLength(50)
                .HasColumnName("payment_number");
            entity.Property(e => e.PaymentType)
                .HasMaxLength(30)
                .HasColumnName("payment_type");
            entity.Property(e => e.Processor)
                .HasMaxLength(50)
                .HasColumnName("processor");
            // IsFixedLength with length 3 maps to a CHAR(3) column. Shorter values are padded by
            // the database on storage, and MySQL drops the trailing spaces on read by default.
            entity.Property(e => e.ProcessorVersion)
                .HasMaxLength(3)
                .IsFixedLength()
                .HasColumnName("processor_version");
            // A fixed four-character reason code (CHAR(4)), with the free-text explanation stored
            // separately in reason_description.
            entity.Property(e => e.ReasonCode)
                .HasMaxLength(4)
                .IsFixedLength()
                .HasColumnName("reason_code");
            entity.Property(e => e.ReasonDescription)
                .HasMaxLength(255)
                .HasColumnName("reason_description");
            entity.Property(e => e.ReferenceNumber)
                .HasMaxLength(255)
                .HasColumnName("reference_number");
            entity.Property(e => e.SourceIban)
                .IsRequired()
                .HasMaxLength(30)
                .HasColumnName("source_iban");
            // Status is an integer code here. The views map text status columns beside integer
            // ones, so the integer is the stored form.
            entity.Property(e => e.Status)
                .HasColumnType("int(11)")
                .HasColumnName("status");
            entity.Property(e => e.Timestamp)
                .HasColumnType("bigint(20)")
                .HasColumnName("timestamp");
            entity.Property(e => e.TrackingId)
                .IsRequired()
                .HasMaxLength(40)
                .HasColumnName("tracking_id");
            entity.Property(e => e.Wage)
                .HasColumnType("bigint(20)")
                .HasColumnName("wage");
        });

        // Statement turnovers: one row per account statement entry, unique by voucherId. Column
        // names in this table are camelCase, not snake_case, which matters for any raw SQL.
        modelBuilder.Entity<StatementTurnover>(entity =>
        {
            entity.ToTable("statement_turnovers");

            entity.HasCharSet("utf8")
                .UseCollation("utf8_general_ci");

            entity.HasIndex(e => e.Amount, "idx_amount");

            entity.HasIndex(e => e.Iban, "idx_iban");

            // IsUnique means inserting a second row with an existing voucherId fails with a
            // duplicate-key error from the database when SaveChanges runs, so importers must check
            // for or tolerate existing vouchers.
            entity.HasIndex(e => e.VoucherId, "idx_voucherId").IsUnique();

            // A 64-bit Id without a column name, so the column is named Id. By convention it is
            // the key, and for an integer key EF Core expects the database to generate the value.
            entity.Property(e => e.Id).HasColumnType("bigint(20)");
            // Amount and Balance are whole 64-bit integers here, unlike the decimal amount in
            // orders and outbox, so amounts copied between them must be whole numbers.
            entity.Property(e => e.Amount)
                .HasColumnType("bigint(20)")
                .HasColumnName("amount");
            entity.Property(e => e.ArticleDescription)
                .HasMaxLength(255)
                .HasColumnName("articleDescription");
            entity.Property(e => e.Balance)
                .HasColumnType("bigint(20)")
                .HasColumnName("balance");
            // No max length is set for iban or voucherId, so their SQL types come from the
            // provider's default for unbounded strings.
            entity.Property(e => e.Iban).HasColumnName("iban");
            entity.Property(e => e.ReferenceNumber)
                .HasMaxLength(255)
                .HasColumnName("referenceNumber");
            entity.Property(e => e.TurnoverType)
                .HasColumnType("int(11)")
                .HasColumnName("turnoverType");
            entity.Property(e => e.VoucherBranchCode)
                .HasMaxLength(255)
                .HasColumnName("voucherBranchCode");
            entity.Property(e => e.VoucherBranchName)
                .HasMaxLength(255)
                .HasColumnName("voucherBranchName");
            // VoucherDate is kept as text of up to 255 characters, next to a numeric copy in
            // voucherDate_unixts. Range filters and sorting should use the numeric column, since
            // text dates compare character by character.
            entity.Property(e => e.VoucherDate)
                .HasMaxLength(255)
                .HasColumnName("voucherDate");
            entity.Property(e => e.VoucherDateUnixts)
                .HasColumnType("bigint(20)")
                .HasColumnName("voucherDate_unixts");
            entity.Property(e => e.VoucherDescription)
                .HasMaxLength(255)
                .HasColumnName("voucherDescription");
            entity.Property(e => e.VoucherId).HasColumnName("voucherId");
        });

        // Transaction events have the same columns as order events plus order_id, which is indexed
        // so all events for one order can be fetched without a full scan.
        modelBuilder.Entity<TransactionEvent>(entity =>
        {
            entity.ToTable("transaction_events");

            entity.HasCharSet("utf8")
                .UseCollation("utf8_general_ci");

            entity.HasIndex(e => e.OrderId, "IDX_orderid");

            entity.HasIndex(e => e.ReferenceId, "IDX_ref");

            entity.Property(e => e.Id).HasMaxLength(50);
            entity.Property(e => e.Appendix)
                .HasMaxLength(2000)
                .HasColumnName("appendix");
            entity.Property(e => e.EventData)
                .HasMaxLength(2000)
                .HasColumnName("event_data");
            entity.Property(e => e.EventMessage)
                .HasMaxLength(255)
                .HasColumnName("event_message");
            entity.Property(e => e.EventTime)
                .HasColumnType("bigint(20)")
                .HasColumnName("event_time");
            entity.Property(e => e.EventType)
                .HasMaxLength(100)
                .HasColumnName("event_type");
            entity.Property(e => e.Handler)
                .HasMaxLength(255)
                .HasColumnName("handler");
            // order_id here allows 100 characters, while orders.id allows 40, so this column can
            // hold any order id.
            entity.Property(e => e.OrderId)
                .HasMaxLength(100)
                .HasColumnName("order_id");
            entity.Property(e => e.ReferenceId)
                .HasMaxLength(50)
                .HasColumnName("reference_id");
        });

        // A read-only statement view. HasNoKey means rows have no identity, so two identical rows
        // come back as two separate objects and Find cannot be used.
        modelBuilder.Entity<VwAccStatement>(entity =>
        {
            entity.HasNoKey();
            // ToView tells EF Core the view already exists. Migrations do not create or change it,
            // so a change to the view's SQL must be made in the database by hand.
            entity.ToView("VW_ACC_STATEMENT");

            // Each text column of a view sets its own charset, because views get no table-level
            // override and would otherwise take the model's latin1 default.
            entity.Property(e => e.ArticleDescription)
                .HasMaxLength(255)
                .HasCharSet("utf8")
                .UseCollation("utf8_general_ci")
                .HasColumnName("articleDescription");
            entity.Property(e => e.Balance)
                .HasColumnType("bigint(20)")
                .HasColumnName("balance");
            // The view splits movement into credit and debit columns plus transaction_amount,
            // while the table stores one amount with a turnoverType. The split is done by the
            // view's SQL, not by this code.
            entity.Property(e => e.CreditAmount)
                .HasColumnType("bigint(20)")
                .HasColumnName("creditAmount");
            entity.Property(e => e.DebitAmount)
                .HasColumnType("bigint(20)")
                .HasColumnName("debitAmount");
            entity.Property(e => e.Iban)
                .HasMaxLength(255)
                .HasCharSet("utf8")
                .UseCollation("utf8_general_ci")
                .HasColumnName("iban");
            entity.Property(e => e.Id)
                .HasColumnType("bigint(20)");
            entity.Property(e => e.ReferenceNumber)
                .HasMaxLength(255)
                .HasCharSet("utf8")
                .UseCollation("utf8_general_ci")
                .HasColumnName("referenceNumber");
            entity.Property(e => e.TransactionAmount)
                .HasColumnType("bigint(20)")
                .HasColumnName("transaction_amount");
            entity.Property(e => e.TurnoverType)
                .HasColumnType("int(11)")
                .HasColumnName("turnoverType");
            entity.Property(e => e.VoucherBranchCode)
                .HasMaxLength(255)
                .HasCharSet("utf8")
                .UseCollation("utf8_general_ci")
                .HasColumnName("voucherBranchCode");
            entity.Property(e => e.VoucherBranchName)
                .HasMaxLength(255)
                .HasCharSet("utf8")
                .UseCollation("utf8_general_ci")
                .HasColumnName("voucherBranchName");
            // The view's voucherDate is at most 6 characters, while the table column allows 255.
            // It has no charset call, so it follows the model default.
            entity.Property(e => e.VoucherDate)
                .HasMaxLength(6)
                .HasColumnName("voucherDate");
            entity.Property(e => e.VoucherDateUnixts)
                .HasColumnType("bigint(20)")
                .HasColumnName("voucherDate_unixts");
            entity.Property(e => e.VoucherDescription)
                .HasMaxLength(255)
                .HasCharSet("utf8")
                .UseCollation("utf8_general_ci")
                .HasColumnName("voucherDescription");
            entity.Property(e => e.VoucherId)
                .HasMaxLength(255)
                .HasCharSet("utf8")
                .UseCollation("utf8_general_ci")
                .HasColumnName("voucherId");
        });

        // Read-only order listing from VW_ORDERS. It adds client_name, persian_date, status text
        // and scheduling fields (run_on, run_type) to the columns of orders.
        modelBuilder.Entity<VwOrder>(entity =>
        {
            entity.HasNoKey();
            entity.ToView("VW_ORDERS");

            entity.Property(e => e.AchWage)
                .HasColumnType("int(11)")
                .HasColumnName("ach_wage");
            entity.Property(e => e.Amount)
                .HasPrecision(18)
                .HasColumnName("amount");
            entity.Property(e => e.AssignedUsers)
                .HasMaxLength(2000)
                .HasCharSet("utf8")
                .UseCollation("utf8_general_ci")
                .HasColumnName("assigned_users");
            entity.Property(e => e.ClientId)
                .HasMaxLength(100)
                .HasCharSet("utf8")
                .UseCollation("utf8_general_ci")
                .HasColumnName("client_id");
            // utf8mb4 with a general collation, unlike the utf8 order columns. Comparisons that
            // join or filter across the two may need an explicit collation in raw SQL.
            entity.Property(e => e.ClientName)
                .HasMaxLength(200)
                .HasCharSet("utf8mb4")
                .UseCollation("utf8mb4_general_ci")
                .HasColumnName("client_name");
            entity.Property(e => e.Description)
                .HasMaxLength(400)
                .HasCharSet("utf8")
                .UseCollation("utf8_general_ci")
                .HasColumnName("description");
            entity.Property(e => e.DestinationIban)
                .HasMaxLength(50)
                .HasCharSet("utf8")
                .UseCollation("utf8_general_ci")
                .HasColumnName("destination_iban");
            // The view's device is at most 8 characters with utf8mb4_unicode_ci, while
            // orders.device allows 10 in utf8.
            entity.Property(e => e.Device)
                .HasMaxLength(8)
                .HasCharSet("utf8mb4")
                .UseCollation("utf8mb4_unicode_ci")
                .HasColumnName("device");
            entity.Property(e => e.ExecutionResult)
                .HasMaxLength(4000)
                .HasCharSet("utf8")
                .UseCollation("utf8_general_ci")
                .HasColumnName("execution_result");
            entity.Property(e => e.Id)
                .IsRequired()
                .HasMaxLength(40)
                .HasCharSet("utf8")
                .UseCollation("utf8_general_ci")
                .HasColumnName("id");
            entity.Property(e => e.KartableId)
                .HasColumnType("int(11)")
                .HasColumnName("kartable_id");
            // Upper-case column NAME. MySQL column names are case-insensitive, so it still
            // resolves, but the spelling matters to any code that reads result columns by exact
            // name.
            entity.Property(e => e.Name)
                .HasMaxLength(255)
                .HasCharSet("utf8")
                .UseCollation("utf8_general_ci")
                .HasColumnName("NAME");
            entity.Property(e => e.NormalWage)
                .HasColumnType("int(11)")
                .HasColumnName("normal_wage");
            entity.Property(e => e.NumberOfTransactions)
                .HasColumnType("int(11)")
                .HasColumnName("number_of_transactions");
            entity.Property(e => e.PersianDate)
                .HasMaxLength(10)
                .HasCharSet("utf8")
                .UseCollation("utf8_general_ci")
                .HasColumnName("persian_date");
            entity.Property(e => e.ReferenceNumber)
                .HasMaxLength(50)
                .HasCharSet("utf8")
                .UseCollation("utf8_general_ci")
                .HasColumnName("reference_number");
            // datetime(4) keeps fractional seconds to four digits (100 microseconds). The orders
            // table holds the same field as an integer, so any conversion is done by the view's
            // SQL.
            entity.Property(e => e.RegistrationTime)
                .HasColumnType("datetime(4)")
                .HasColumnName("registration_time");
            entity.Property(e => e.RtgsWage)
                .HasColumnType("int(11)")
                .HasColumnName("rtgs_wage");
            entity.Property(e => e.SourceIban)
                .HasMaxLength(50)
                .HasCharSet("utf8")
                .UseCollation("utf8_general_ci")
                .HasColumnName("source_iban");
            // A status label of up to 37 characters given next to the integer status_id. Filters
            // should use status_id, since the label is text built by the view.
            entity.Property(e => e.Status)
                .HasMaxLength(37)
                .HasCharSet("utf8mb4")
                .UseCollation("utf8mb4_unicode_ci")
                .HasColumnName("status");
            entity.Property(e => e.StatusId)
                .HasColumnType("int(11)")
                .HasColumnName("status_id");
            entity.Property(e => e.TariffWage)
                .HasColumnType("bigint(20)")
                .HasColumnName("tariff_wage");
            entity.Property(e => e.Timestamp)
                .HasColumnType("datetime(4)")
                .HasColumnName("timestamp");
            entity.Property(e => e.TrackingId)
                .HasMaxLength(40)
                .HasCharSet("utf8")
                .UseCollation("utf8_general_ci")
                .HasColumnName("tracking_id");
            entity.Property(e => e.Wage)
                .HasColumnType("bigint(20)")
                .HasColumnName("wage");
            entity.Property(e => e.RunOn)
                .HasColumnType("datetime")
                .HasColumnName("run_on");
            // An enum column that accepts only INSTANT or ON_SCHEDULE, defaulting to INSTANT in
            // the database. The view is never written through EF Core, so the default here only
            // describes the column.
            entity.Property(e => e.RunType)
                .IsRequired()
                .HasDefaultValueSql("'INSTANT'")
                .HasColumnType("enum('INSTANT','ON_SCHEDULE')")
                .HasCharSet("utf8")
                .UseCollation("utf8_general_ci")
                .HasColumnName("run_type");
        });

        // Per-order status breakdown from VW_ORDERS_DETAILS_STATS, with one transaction count for
        // each combination of order and status the view returns.
        modelBuilder.Entity<VwOrdersDetailsStat>(entity =>
        {
            entity.HasNoKey();
            entity.ToView("VW_ORDERS_DETAILS_STATS");

            entity.Property(e => e.OrderId)
                .IsRequired()
                .HasMaxLength(40)
                .HasCharSet("utf8")
                .UseCollation("utf8_general_ci")
                .HasColumnName("order_id");
            entity.Property(e => e.Status)
                .HasMaxLength(24)
                .HasCharSet("utf8mb4")
                .UseCollation("utf8mb4_unicode_ci")
                .HasColumnName("status");
            entity.Property(e => e.StatusId)
                .HasColumnType("int(11)")
                .HasColumnName("status_id");
            // trx_count is bigint(21), a 64-bit integer, so the property must be wide enough for a
            // 64-bit value.
            entity.Property(e => e.TrxCount)
                .HasColumnType("bigint(21)")
                .HasColumnName("trx_count");
        });

        // Order rows from VW_ORDERS_STATS with client name, a persian_date_year text column, and
        // per-channel counts and wages for ACH, normal and RTGS.
        modelBuilder.Entity<VwOrdersStat>(entity =>
        {
            entity.HasNoKey();
            entity.ToView("VW_ORDERS_STATS");

            entity.Property(e => e.AchTrxCount)
                .HasColumnType("int(11)")
                .HasColumnName("ach_trx_count");
            entity.Property(e => e.AchWage)
                .HasColumnType("int(11)")
                .HasColumnName("ach_wage");
            entity.Property(e => e.Amount)
                .HasPrecision(18)
                .HasColumnName("amount");
            entity.Property(e => e.ClientId)
                .HasMaxLength(100)
                .HasCharSet("utf8")
                .UseCollation("utf8_general_ci")
                .HasColumnName("client_id");
            entity.Property(e => e.ClientName)
                .HasMaxLength(200)
                .HasCharSet("utf8mb4")
                .UseCollation("utf8mb4_general_ci")
                .HasColumnName("client_name");
            entity.Property(e => e.Description)
                .HasMaxLength(400)
                .HasCharSet("utf8")
                .UseCollation("utf8_general_ci")
                .HasColumnName("description");
            entity.Property(e => e.Id)
                .IsRequired()
                .HasMaxLength(40)
                .HasCharSet("utf8")
                .UseCollation("utf8_general_ci")
                .HasColumnName("id");
            entity.Property(e => e.Name)
                .HasMaxLength(255)
                .HasCharSet("utf8")
                .UseCollation("utf8_general_ci")
                .HasColumnName("name");
            entity.Property(e => e.NormalTrxCount)
                .HasColumnType("int(11)")
                .HasColumnName("normal_trx_count");
            entity.Property(e => e.NormalWage)
                .HasColumnType("int(11)")
                .HasColumnName("normal_wage");
            entity.Property(e => e.NumberOfTransactions)
                .HasColumnType("int(11)")
                .HasColumnName("number_of_transactions");
            // A text year of up to 10 characters, which grouping or filtering by year uses as a
            // string and not as a number.
            entity.Property(e => e.PersianDateYear)
                .HasMaxLength(10)
                .HasCharSet("utf8")
                .UseCollation("utf8_general_ci")
                .HasColumnName("persian_date_year");
            entity.Property(e => e.RegistrationTime)
                .HasColumnType("datetime(4)")
                .HasColumnName("registration_time");
            entity.Property(e => e.RtgsTrxCount)
                .HasColumnType("int(11)")
                .HasColumnName("rtgs_trx_count");
            entity.Property(e => e.RtgsWage)
                .HasColumnType("int(11)")
                .HasColumnName("rtgs_wage");
            entity.Property(e => e.SourceIban)
                .HasMaxLength(50)
                .HasCharSet("utf8")
                .UseCollation("utf8_general_ci")
                .HasColumnName("source_iban");
            // Status text here is at most 29 characters, against 37 in VW_ORDERS and 24 in
            // VW_ORDERS_DETAILS_STATS, so each view's label column has its own width.
            entity.Property(e => e.Status)
                .HasMaxLength(29)
                .HasCharSet("utf8mb4")
                .UseCollation("utf8mb4_unicode_ci")
                .HasColumnName("status");
            entity.Property(e => e.StatusId)
                .HasColumnType("int(11)")
                .HasColumnName("status_id");
            entity.Property(e => e.Wage)
                .HasColumnType("bigint(20)")
                .HasColumnName("wage");
        });

        // Read-only transaction listing from VW_TRANSACTIONS, built on the outbox columns plus
        // client_name, persian_date, status text and status code.
        modelBuilder.Entity<VwTransaction>(entity =>
        {
            entity.HasNoKey();
            entity.ToView("VW_TRANSACTIONS");

            entity.Property(e => e.Amount)
                .HasPrecision(18)
                .HasColumnName("amount");
            entity.Property(e => e.ClientId)
                .HasMaxLength(50)
                .HasCharSet("utf8")
                .UseCollation("utf8_general_ci")
                .HasColumnName("client_id");
            entity.Property(e => e.ClientName)
                .HasMaxLength(200)
                .HasCharSet("utf8mb4")
                .UseCollation("utf8mb4_general_ci")
                .HasColumnName("client_name");
            entity.Property(e => e.Description)
                .HasMaxLength(300)
                .HasCharSet("utf8")
                .UseCollation("utf8_general_ci")
                .HasColumnName("description");
            entity.Property(e => e.DestinationAccountOwner)
                .IsRequired()
                .HasMaxLength(100)
                .HasCharSet("utf8")
                .UseCollation("utf8_general_ci")
                .HasColumnName("destination_account_owner");
            entity.Property(e => e.DestinationIban)
                .IsRequired()
                .HasMaxLength(30)
                .HasCharSet("utf8")
                .UseCollation("utf8_general_ci")
                .HasColumnName("destination_iban");
            entity.Property(e => e.Id)
                .IsRequired()
                .HasMaxLength(30)
                .HasCharSet("utf8")
                .UseCollation("utf8_general_ci")
                .HasColumnName("id");
            // Exposed as int(4), a 32-bit integer, where outbox.is_succeed has no explicit type in
            // this model, so the two properties are not declared with the same SQL type here.
            entity.Property(e => e.IsSucceed)
                .HasColumnType("int(4)")
                .HasColumnName("is_succeed");
            entity.Property(e => e.LastUpdate)
                .HasColumnType("datetime")
                .HasColumnName("last_update");
            // message is a text column in the view, where the outbox table limits message to 1000
            // characters.
            entity.Property(e => e.Message)
                .HasColumnType("text")
                .HasCharSet("utf8")
                .UseCollation("utf8_general_ci")
                .HasColumnName("message");
            entity.Property(e => e.OrderId)
                .IsRequired()
                .HasMaxLength(40)
                .HasCharSet("utf8")
                .UseCollation("utf8_general_ci")
                .HasColumnName("order_id");
            entity.Property(e => e.PaymentNumber)
                .HasMaxLength(50)
                .HasCharSet("utf8")
                .UseCollation("utf8_general_ci")
                .HasColumnName("payment_number");
            entity.Property(e => e.PersianDate)
                .HasMaxLength(10)
                .HasCharSet("utf8")
                .UseCollation("utf8_general_ci")
                .HasColumnName("persian_date");
            // The view's processor is at most 5 characters in utf8mb4, while outbox.processor
            // allows 50 in utf8.
            entity.Property(e => e.Processor)
                .HasMaxLength(5)
                .HasCharSet("utf8mb4")
                .UseCollation("utf8mb4_unicode_ci")
                .HasColumnName("processor");
            entity.Property(e => e.ReasonCode)
                .HasMaxLength(4)
                .IsFixedLength()
                .HasCharSet("utf8")
                .UseCollation("utf8_general_ci")
                .HasColumnName("reason_code");
            entity.Property(e => e.ReasonDescription)
                .HasMaxLength(255)
                .HasCharSet("utf8")
                .UseCollation("utf8_general_ci")
                .HasColumnName("reason_description");
            entity.Property(e => e.ReferenceNumber)
                .HasMaxLength(255)
                .HasCharSet("utf8")
                .UseCollation("utf8_general_ci")
                .HasColumnName("reference_number");
            entity.Property(e => e.SourceIban)
                .IsRequired()
                .HasMaxLength(30)
                .HasCharSet("utf8")
                .UseCollation("utf8_general_ci")
                .HasColumnName("source_iban");
            // Status and StatusCode have no HasColumnName, so they bind to columns named Status
            // and StatusCode, unlike the snake_case names around them.
            entity.Property(e => e.Status)
                .HasMaxLength(35)
                .HasCharSet("utf8mb4")
                .UseCollation("utf8mb4_unicode_ci");
            entity.Property(e => e.StatusCode)
                .HasColumnType("int(11)");
            // Column TIMESTAMP in upper case as datetime(4), while outbox.timestamp is a bigint.
            // MySQL matches the name regardless of case, so it still binds.
            entity.Property(e => e.Timestamp)
                .HasColumnType("datetime(4)")
                .HasColumnName("TIMESTAMP");
            entity.Property(e => e.TrackingId)
                .IsRequired()
                .HasMaxLength(40)
                .HasCharSet("utf8")
                .UseCollation("utf8_general_ci")
                .HasColumnName("tracking_id");
            // Wage stays a 64-bit integer, as in the outbox table, so whole wage values pass
            // through the view with no type change.
            entity.Property(e => e.Wage)
                .HasColumnType("bigint(20)")
                .HasColumnName("wage");
        });
    }
}
