using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using LanbeLia.Infrastructure.Messagerie;

#nullable disable

namespace LanbeLia.Infrastructure.Messagerie.Migrations
{
    [DbContext(typeof(MessagerieDbContext))]
    [Migration("20261003074138_InitialMessagerie")]
    partial class InitialMessagerie
    {
    }
}
