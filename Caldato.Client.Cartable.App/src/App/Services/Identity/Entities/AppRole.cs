/*
 * Role record holding only a name and its normalized form.
 */
using Microsoft.AspNetCore.Identity;

namespace Caldato.Client.Cartable.App.App.Services.Identity.Entities
{
    public class AppRole
    {
        public string Name { get; set; }
        
        public string NormalizedName { get; set; }
       
    }
}
