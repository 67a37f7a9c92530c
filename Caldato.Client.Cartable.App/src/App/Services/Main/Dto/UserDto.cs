/*
 * Holds user details with data annotation rules that are checked when the model is validated. Id
 * and Email are optional, but an Id that is given must be 3 to 100 characters long.
 */
using Persian.Plus.DataAnnotations;
using System.ComponentModel.DataAnnotations;

namespace Caldato.Client.Cartable.App.App.Services.Main.Dto;

public class UserDto
{
    [StringLength(maximumLength: 100, MinimumLength = 3)]
    public string Id { get; set; }

    [Required]
    [StringLength(maximumLength: 100, MinimumLength = 3)]
    [PersianLetters]
    public string FirstName { get; set; }

    [Required]
    [StringLength(maximumLength: 100, MinimumLength = 3)]
    [PersianLetters]
    public string LastName { get; set; }

    [Required]
    [IranianNationalCode]
    public string NationalCode { get; set; }

    /// <summary>
    /// The pattern must match the whole value: 09 followed by nine digits, for example 09123456789,
    /// which has 11 characters.
    /// </summary>
    [Required]
    [RegularExpression("09[0-9]{9}")]
    public string MobileNumber { get; set; }

    [EmailAddress]
    public string Email { get; set; }

    [Required]
    public bool CanAddOrEditPaymentOrder { get; set; }

    [Required]
    public bool CanConfirmPaymentOrder { get; set; }

    [Required]
    public bool CanViewReports { get; set; }
}
