using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Facturas.Models;
using Facturas.Utils;
using Facturas.Services;

namespace Facturas.Controllers;

[ApiController]
[Route("api/[controller]")]
public partial class CotizacionesController : ControllerBase
{
    
}
