/*
 * Registers an AutoMapper map from SingleTransaction to SingleTransactionRequest, and through
 * ReverseMap the map back the other way.
 */
using AutoMapper;
using Caldato.Client.Cartable.App.App.Models;

namespace Caldato.Client.Cartable.App.Infrastructure.Configs;

public class MappingProfileConfiguration : Profile
{
    public MappingProfileConfiguration()
    {
        CreateMap<SingleTransaction, SingleTransactionRequest>()
            .ReverseMap();
    }
}
