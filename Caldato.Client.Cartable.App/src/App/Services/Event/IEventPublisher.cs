/*
 * Publishes an AppEvent carrying a payload of any type, returning a task the caller can await.
 */
using System.Threading.Tasks;
using Newtonsoft.Json.Serialization;
using Caldato.Client.Cartable.App.App.Models;
using Caldato.Client.Cartable.App.App.Services.Identity.Stores;

namespace Caldato.Client.Cartable.App.App.Services.Event
{
    public interface IEventPublisher
    {
        Task RaiseEvent<T>(AppEvent<T> @event);
    }
}
