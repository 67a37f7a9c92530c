/*
 * Maps the Event entity to its table for EF Core: a key generated on add, required and
 * length-limited columns, non-Unicode columns for identifiers and codes, and indexes on Subject
 * and SubjectId. EventDbContext applies this mapping when it builds its model.
 */
namespace Api.Infrastructure.EventServices.Data.Entities.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

 public class EventEntityConfiguration : IEntityTypeConfiguration<Event>
    {
        public void Configure(EntityTypeBuilder<Event> builder)
        {
            builder.HasKey(e => e.Id);
            builder
                .Property(e => e.Id)
                .ValueGeneratedOnAdd()
                .IsRequired();
            builder.Property(e => e.Subject).IsRequired().IsUnicode(false).HasMaxLength(100);
            // Up to 36 characters, the length of a GUID in its hyphenated text form.
            builder.Property(e => e.SubjectId).IsRequired().IsUnicode(false).HasMaxLength(36);
            builder.Property(e => e.Target).IsUnicode(false).HasMaxLength(100);
            builder.Property(e => e.TargetId).IsUnicode(false).HasMaxLength(36);
            builder.Property(e => e.CategoryTitle).IsUnicode().HasMaxLength(100);
            builder.Property(e => e.CategoryId).IsUnicode(false).HasMaxLength(100);

            builder.Property(e => e.EventType).IsRequired().IsUnicode(false).HasMaxLength(100);
            builder.Property(e => e.Title).IsRequired().IsUnicode().HasMaxLength(300);
            // With no max length set, Description and PayloadJson map to the provider's unbounded
            // text type.
            builder.Property(e => e.Description).IsUnicode();
            builder.Property(e => e.PayloadJson).IsUnicode();
            builder.Property(e => e.PayloadDataType).IsUnicode(false).HasMaxLength(1000);


            builder.Property(e => e.OccuredBy).IsUnicode(false).HasMaxLength(100);
            builder.Property(e => e.OccuredByDisplayName).IsUnicode().HasMaxLength(300);

            builder.Property(e => e.OccuredOn).IsRequired();
            builder.Property(e => e.Status).IsUnicode(false).HasMaxLength(50);


            // These indexes serve the Subject plus SubjectId filters in EntityFrameworkEventStore
            // and EventServiceAspNetHelper.
            builder.HasIndex(e => e.Subject);
            builder.HasIndex(e => e.SubjectId);

        }
    }  
