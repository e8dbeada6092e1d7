using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Facturas.Models;

namespace Facturas.Controllers;

[ApiController]
[Route("api/[controller]")]
public partial class CotizacionesController : ControllerBase
{
    
}
