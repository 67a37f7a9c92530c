namespace Api.Infrastructure.EventServices.Data.Entities;

using System;

 /// <summary>
 /// One recorded business event row; only EventType, Subject, SubjectId, Title and OccuredOn are
 /// required by the mapping.
 /// </summary>
 public class Event
    {
        public long Id { get; set; }

        /// <summary>
        /// created, updated, removed
        /// </summary>
        public string? EventType { get; set; }

        /// <summary>
        /// Store, Product
        /// </summary>
        public string? Subject { get; set; }
        /// <summary>
        /// Store Id, product sku
        /// </summary>
        public string? SubjectId { get; set; }


        /// <summary>
        /// Product, media
        /// </summary>
        public string? Target { get; set; }
        /// <summary>
        /// Product sku , media Id
        /// </summary>
        public string? TargetId { get; set; }

        public string? CategoryId { get; set; }
        public string? CategoryTitle { get; set; }

        public string? Title { get; set; }
        public string? Description { get; set; }

  
        /// <summary>
        /// Payload serialized with System.Text.Json; PayloadDataType holds its runtime type name
        /// for reading it back.
        /// </summary>
        public string? PayloadJson { get; set; }
        public string? PayloadDataType { get; set; }


        /// <summary>
        /// Set from local server time, not UTC.
        /// </summary>
        public DateTime OccuredOn { get; set; }

        /// <summary>
        /// user id
        /// </summary>
        public string? OccuredBy { get; set; }

        /// <summary>
        /// user full name
        /// </summary>
        public string? OccuredByDisplayName { get; set; }


        public string? Status { get; set; }


    }
