/*
 * Runs a step-by-step chat dialog that gathers the fields of a new product and saves it once the
 * user confirms. Each request carries the current step in Body.Status and the user's answer in
 * Body.Value. Each reply returns the next step number in Parameters.Status, and the client is
 * expected to send that number back on its next call. Answers between calls are kept as
 * T_Variables rows keyed by variable name, chat, flow "Productos_Crear" and user, so every request
 * can open a fresh database context. Step 8 reads all the stored answers back to build an HTML
 * summary, step 9 reads them again to insert a T_Productos row, and step 10 either restarts at the
 * category question or ends with Status -1.
 */
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Facturas.Models;
using Microsoft.EntityFrameworkCore;

namespace Facturas.Controllers
{
    /// <summary>
    /// With the "api/[controller]" template the action below answers POST api/Productos/Crear.
    /// [ApiController] makes the body bind from JSON and rejects an invalid model with a 400 before
    /// the method runs.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class ProductosController : ControllerBase
    {
        /// <summary>
        /// Handles one turn of the dialog. It saves Body.Value under the variable that belongs to
        /// Body.Status, then returns the next question, its input kind (list or free text) and the
        /// next status. Every branch returns 200 OK, including errors, so the client detects the
        /// end of the flow only through Status -1.
        /// </summary>
        [HttpPost("[action]")]
        public async Task<IActionResult> Crear([FromBody] Classes.Booti.ChatBody Body)
        {
            // Any exception thrown below, whether from parsing, database access or a null lookup,
            // is turned into a chat message with Status -1 by the catch at the end.
            try
            {
				//Crear instancias del contexto
				using FacturasContext _Context = new FacturasContext();

                // Step 0 stores nothing; it only opens the flow with the category list.
                if(Body.Status == 0)
				{
					//Buscar Categorias de productos
					List<Classes.Booti.ChatReturn.Entry._List._Options> array_categorias = new List<Classes.Booti.ChatReturn.Entry._List._Options>();
					// Categories are sorted by name for display. Each option's Value is the
					// category Id as a string, and that string comes back as Body.Value at step 1.
					// An empty table yields a list with no options.
					List<T_Productos_Categorias> categorias = await _Context.T_Productos_Categorias.OrderBy(u => u.Nombre).ToListAsync();
					foreach (T_Productos_Categorias categoria in categorias)
						array_categorias.Add(new Classes.Booti.ChatReturn.Entry._List._Options { Value = categoria.Id.ToString(), Text = categoria.Nombre });

					//Regresar la primer pregunta
					return Ok(new Classes.Booti.ChatReturn
					{
						Answers = new List<Classes.Booti.ChatReturn.Message>() { new Classes.Booti.ChatReturn.Message { Text = new Classes.Booti.ChatReturn.Message._Text { Text = "¿Cual es la categoria del producto o servicio?" } } },
						Question = new Classes.Booti.ChatReturn.Entry { List = new Classes.Booti.ChatReturn.Entry._List { Options = array_categorias } },
						Parameters = new Classes.Booti.ChatReturn.Options { Status = 1 }
					});
				}

				else if (Body.Status == 1)
				{
					//Almacenar la respuesta
					T_Variables Variable = await _Context.T_Variables.Where(u => u.Nombre == "Categoria" && u.Chat == Body.Chatusername && u.Flow == "Productos_Crear" && u.User == Body.Username).FirstOrDefaultAsync();
					// Works as an upsert on (Nombre, Chat, Flow, User). When the user answers the
					// same step again, the existing row is overwritten instead of a second one
					// being added, so the lookups later in this method find a single current
					// answer.
					if (Variable == null)
					{
                        Variable = new T_Variables
						{
							Chat = Body.Chatusername,
							Nombre = "Categoria",
							Flow = "Productos_Crear",
							User = Body.Username,
							Numero = Convert.ToInt32(Body.Value)
						};
						// Add only begins tracking the new row; nothing reaches the database until
						// SaveChangesAsync below.
						_Context.T_Variables.Add(Variable);
					}
					else
					{
						// Convert.ToInt32 turns "3" into 3 and a null value into 0, while a value
						// such as "abc" throws FormatException, which the catch turns into the
						// error reply.
						Variable.Numero = Convert.ToInt32(Body.Value);
					}
					// The answer must be saved before replying, because the next request uses a
					// new context and can only see what is already stored.
					await _Context.SaveChangesAsync();


					// A free-text input with a placeholder replaces the list, and Status 2 sends
					// the typed name to the next branch.
					return Ok(new Classes.Booti.ChatReturn
					{
						Answers = new List<Classes.Booti.ChatReturn.Message>() { new Classes.Booti.ChatReturn.Message { Text = new Classes.Booti.ChatReturn.Message._Text { Text = "¿Cual es el nombre del producto o servicio?" } } },
						Question = new Classes.Booti.ChatReturn.Entry { Input = new Classes.Booti.ChatReturn.Entry._Input { Text = new Classes.Booti.ChatReturn.Entry._Input._Text { Placeholder = "Ejemplo: Consulta medica" } } },
						Parameters = new Classes.Booti.ChatReturn.Options { Status = 2 }
					});
				}

				else if (Body.Status == 2)
				{
					//Almacenar la respuesta
					T_Variables Variable = await _Context.T_Variables.Where(u => u.Nombre == "Nombre" && u.Chat == Body.Chatusername && u.Flow == "Productos_Crear" && u.User == Body.Username).FirstOrDefaultAsync();
					// Same upsert as the category, except the raw text goes into Texto and Numero
					// stays unset. The text is HTML-encoded only when the summary is built, not
					// when it is stored.
					if (Variable == null)
					{
						Variable = new T_Variables
						{
							Chat = Body.Chatusername,
							Nombre = "Nombre",
							Flow = "Productos_Crear",
							User = Body.Username,
							Texto = Body.Value
						};
						_Context.T_Variables.Add(Variable);
					}
					else
					{
						Variable.Texto = Body.Value;
					}
					await _Context.SaveChangesAsync();


					// Status 3 routes the description answer to the next branch.
					return Ok(new Classes.Booti.ChatReturn
					{
						Answers = new List<Classes.Booti.ChatReturn.Message>() { new Classes.Booti.ChatReturn.Message { Text = new Classes.Booti.ChatReturn.Message._Text { Text = "¿Cual es la descripcion del producto o servicio?" } } },
						Question = new Classes.Booti.ChatReturn.Entry { Input = new Classes.Booti.ChatReturn.Entry._Input { Text = new Classes.Booti.ChatReturn.Entry._Input._Text { Placeholder = "Ejemplo: Honorarios medicos de consulta" } } },
						Parameters = new Classes.Booti.ChatReturn.Options { Status = 3 }
					});
				}

				else if (Body.Status == 3)
				{
					//Almacenar la respuesta
					T_Variables Variable = await _Context.T_Variables.Where(u => u.Nombre == "Descripcion" && u.Chat == Body.Chatusername && u.Flow == "Productos_Crear" && u.User == Body.Username).FirstOrDefaultAsync();
					// The description is stored with no length or content check, and the same
					// holds for the following text fields.
					if (Variable == null)
					{
						Variable = new T_Variables
						{
							Chat = Body.Chatusername,
							Nombre = "Descripcion",
							Flow = "Productos_Crear",
							User = Body.Username,
							Texto = Body.Value
						};
						_Context.T_Variables.Add(Variable);
					}
					else
					{
						Variable.Texto = Body.Value;
					}
					await _Context.SaveChangesAsync();


					// The question text contains an HTML anchor, so the client is expected to
					// render Text as HTML. The answer returns with Status 4.
					return Ok(new Classes.Booti.ChatReturn
					{
						Answers = new List<Classes.Booti.ChatReturn.Message>() { new Classes.Booti.ChatReturn.Message { Text = new Classes.Booti.ChatReturn.Message._Text { Text = "¿Cual es el codigo ante el SAT del producto o servicio?, puedes utilizar el siguiente enlace para localizarlo <a href=\"http://pys.sat.gob.mx/PyS/catPyS.aspx\" target=\"_blank\">http://pys.sat.gob.mx/PyS/catPyS.aspx</a>" } } },
						Question = new Classes.Booti.ChatReturn.Entry { Input = new Classes.Booti.ChatReturn.Entry._Input { Text = new Classes.Booti.ChatReturn.Entry._Input._Text { Placeholder = "Ejemplo: 50151513" } } },
						Parameters = new Classes.Booti.ChatReturn.Options { Status = 4 }
					});
				}

				else if (Body.Status == 4)
				{
					//Almacenar la respuesta
					T_Variables Variable = await _Context.T_Variables.Where(u => u.Nombre == "Codigo_Sat" && u.Chat == Body.Chatusername && u.Flow == "Productos_Crear" && u.User == Body.Username).FirstOrDefaultAsync();
					// The SAT code is kept as free text and is not checked against any catalog
					// here.
					if (Variable == null)
					{
						Variable = new T_Variables
						{
							Chat = Body.Chatusername,
							Nombre = "Codigo_Sat",
							Flow = "Productos_Crear",
							User = Body.Username,
							Texto = Body.Value
						};
						_Context.T_Variables.Add(Variable);
					}
					else
					{
						Variable.Texto = Body.Value;
					}
					await _Context.SaveChangesAsync();


					return Ok(new Classes.Booti.ChatReturn
					{
						Answers = new List<Classes.Booti.ChatReturn.Message>() { new Classes.Booti.ChatReturn.Message { Text = new Classes.Booti.ChatReturn.Message._Text { Text = "¿Cual es la unidad de medida ante el SAT del producto o servicio?, puedes utilizar el siguiente enlace para localizarla <a href=\"http://pys.sat.gob.mx/PyS/catUnidades.aspx\" target=\"_blank\">http://pys.sat.gob.mx/PyS/catUnidades.aspx</a>" } } },
						Question = new Classes.Booti.ChatReturn.Entry { Input = new Classes.Booti.ChatReturn.Entry._Input { Text = new Classes.Booti.ChatReturn.Entry._Input._Text { Placeholder = "Ejemplo: KGM" } } },
						Parameters = new Classes.Booti.ChatReturn.Options { Status = 5 }
					});
				}

				else if (Body.Status == 5)
				{
					//Almacenar la respuesta
					T_Variables Variable = await _Context.T_Variables.Where(u => u.Nombre == "Unidad_Sat" && u.Chat == Body.Chatusername && u.Flow == "Productos_Crear" && u.User == Body.Username).FirstOrDefaultAsync();
					// Stores the SAT unit of measure under "Unidad_Sat", again as unchecked text.
					if (Variable == null)
					{
						Variable = new T_Variables
						{
							Chat = Body.Chatusername,
							Nombre = "Unidad_Sat",
							Flow = "Productos_Crear",
							User = Body.Username,
							Texto = Body.Value
						};
						_Context.T_Variables.Add(Variable);
					}
					else
					{
						Variable.Texto = Body.Value;
					}
					await _Context.SaveChangesAsync();


					return Ok(new Classes.Booti.ChatReturn
					{
						Answers = new List<Classes.Booti.ChatReturn.Message>() { new Classes.Booti.ChatReturn.Message { Text = new Classes.Booti.ChatReturn.Message._Text { Text = "¿Cual es el SKU o codigo del producto o servicio?" } } },
						Question = new Classes.Booti.ChatReturn.Entry { Input = new Classes.Booti.ChatReturn.Entry._Input { Text = new Classes.Booti.ChatReturn.Entry._Input._Text { Placeholder = "Ejemplo: HONORARIOS" } } },
						Parameters = new Classes.Booti.ChatReturn.Options { Status = 6 }
					});
				}

				else if (Body.Status == 6)
				{
					//Almacenar la respuesta
					T_Variables Variable = await _Context.T_Variables.Where(u => u.Nombre == "Codigo" && u.Chat == Body.Chatusername && u.Flow == "Productos_Crear" && u.User == Body.Username).FirstOrDefaultAsync();
					// Stores the user's own SKU or code under "Codigo".
					if (Variable == null)
					{
						Variable = new T_Variables
						{
							Chat = Body.Chatusername,
							Nombre = "Codigo",
							Flow = "Productos_Crear",
							User = Body.Username,
							Texto = Body.Value
						};
						_Context.T_Variables.Add(Variable);
					}
					else
					{
						Variable.Texto = Body.Value;
					}
					await _Context.SaveChangesAsync();


					return Ok(new Classes.Booti.ChatReturn
					{
						Answers = new List<Classes.Booti.ChatReturn.Message>() { new Classes.Booti.ChatReturn.Message { Text = new Classes.Booti.ChatReturn.Message._Text { Text = "¿Cual es el precio del producto o servicio?" } } },
						Question = new Classes.Booti.ChatReturn.Entry { Input = new Classes.Booti.ChatReturn.Entry._Input { Text = new Classes.Booti.ChatReturn.Entry._Input._Text { Placeholder = "Ejemplo: 150" } } },
						Parameters = new Classes.Booti.ChatReturn.Options { Status = 7 }
					});
				}

				else if (Body.Status == 7)
				{
					//Almacenar la respuesta
					T_Variables Variable = await _Context.T_Variables.Where(u => u.Nombre == "Precio" && u.Chat == Body.Chatusername && u.Flow == "Productos_Crear" && u.User == Body.Username).FirstOrDefaultAsync();
					// The price is kept as text at this step and converted to decimal only at step
					// 9. A value that will not parse therefore fails only after the user confirms
					// the registration.
					if (Variable == null)
					{
						Variable = new T_Variables
						{
							Chat = Body.Chatusername,
							Nombre = "Precio",
							Flow = "Productos_Crear",
							User = Body.Username,
							Texto = Body.Value
						};
						_Context.T_Variables.Add(Variable);
					}
					else
					{
						Variable.Texto = Body.Value;
					}
					await _Context.SaveChangesAsync();


					// These options carry only Value, with no Text. The exact strings "Activo" and
					// "Inactivo" return as Body.Value at step 8 and are compared again at step 9.
					return Ok(new Classes.Booti.ChatReturn
					{
						Answers = new List<Classes.Booti.ChatReturn.Message>() { new Classes.Booti.ChatReturn.Message { Text = new Classes.Booti.ChatReturn.Message._Text { Text = "¿Cual es el estatus inicial del producto o servicio?" } } },
						Question = new Classes.Booti.ChatReturn.Entry { List = new Classes.Booti.ChatReturn.Entry._List { Options = new List<Classes.Booti.ChatReturn.Entry._List._Options> { new Classes.Booti.ChatReturn.Entry._List._Options { Value = "Activo" }, new Classes.Booti.ChatReturn.Entry._List._Options { Value = "Inactivo" } } } },
						Parameters = new Classes.Booti.ChatReturn.Options { Status = 8 }
					});
				}

				else if (Body.Status == 8)
				{
					//Almacenar la respuesta
					T_Variables Variable = await _Context.T_Variables.Where(u => u.Nombre == "Estatus" && u.Chat == Body.Chatusername && u.Flow == "Productos_Crear" && u.User == Body.Username).FirstOrDefaultAsync();
					// This is the last stored answer. After saving it, this branch reads every
					// variable back instead of moving to a new question.
					if (Variable == null)
					{
						Variable = new T_Variables
						{
							Chat = Body.Chatusername,
							Nombre = "Estatus",
							Flow = "Productos_Crear",
							User = Body.Username,
							Texto = Body.Value
						};
						_Context.T_Variables.Add(Variable);
					}
					else
					{
						Variable.Texto = Body.Value;
					}
					await _Context.SaveChangesAsync();


					//Consultar los datos para el resumen
					T_Variables VariableCategoria = await _Context.T_Variables.Where(u => u.Nombre == "Categoria" && u.Chat == Body.Chatusername && u.Flow == "Productos_Crear" && u.User == Body.Username).FirstOrDefaultAsync();
					// Resolves the stored Numero back to the category row, so the summary shows
					// the category name rather than its Id.
					T_Productos_Categorias Categoria = await _Context.T_Productos_Categorias.Where(u => u.Id == VariableCategoria.Numero).FirstOrDefaultAsync();
					// Each remaining answer is fetched with its own query on the same four-part
					// key used when it was saved.
					T_Variables Nombre = await _Context.T_Variables.Where(u => u.Nombre == "Nombre" && u.Chat == Body.Chatusername && u.Flow == "Productos_Crear" && u.User == Body.Username).FirstOrDefaultAsync();
					T_Variables Descripcion = await _Context.T_Variables.Where(u => u.Nombre == "Descripcion" && u.Chat == Body.Chatusername && u.Flow == "Productos_Crear" && u.User == Body.Username).FirstOrDefaultAsync();
					T_Variables CodigoSat = await _Context.T_Variables.Where(u => u.Nombre == "Codigo_Sat" && u.Chat == Body.Chatusername && u.Flow == "Productos_Crear" && u.User == Body.Username).FirstOrDefaultAsync();
					T_Variables UnidadSat = await _Context.T_Variables.Where(u => u.Nombre == "Unidad_Sat" && u.Chat == Body.Chatusername && u.Flow == "Productos_Crear" && u.User == Body.Username).FirstOrDefaultAsync();
					T_Variables Codigo = await _Context.T_Variables.Where(u => u.Nombre == "Codigo" && u.Chat == Body.Chatusername && u.Flow == "Productos_Crear" && u.User == Body.Username).FirstOrDefaultAsync();
					T_Variables Precio = await _Context.T_Variables.Where(u => u.Nombre == "Precio" && u.Chat == Body.Chatusername && u.Flow == "Productos_Crear" && u.User == Body.Username).FirstOrDefaultAsync();
					T_Variables Estatus = await _Context.T_Variables.Where(u => u.Nombre == "Estatus" && u.Chat == Body.Chatusername && u.Flow == "Productos_Crear" && u.User == Body.Username).FirstOrDefaultAsync();
					
					// Values are HTML-encoded because they are concatenated into markup joined
					// with <br>. For example, a name typed as "A<B" shows up as "A&lt;B" instead
					// of opening a tag.
					string Respuesta = "Los datos del producto a registrar son los siguientes:<br><br>" +
						"Categoria: " + WebUtility.HtmlEncode(Categoria.Nombre) + "<br>"+
						"Nombre: " + WebUtility.HtmlEncode(Nombre.Texto) + "<br>" +
						"Descripcion: " + WebUtility.HtmlEncode(Descripcion.Texto) + "<br>" +
						"Codigo Sat: " + WebUtility.HtmlEncode(CodigoSat.Texto) + "<br>" +
						"Unidad Sat: " + WebUtility.HtmlEncode(UnidadSat.Texto) + "<br>" +
						"Codigo: " + WebUtility.HtmlEncode(Codigo.Texto) + "<br>" +
						"Precio: " + WebUtility.HtmlEncode(Precio.Texto) + "<br>" +
						"Estatus: " + WebUtility.HtmlEncode(Estatus.Texto) + "<br>";



                    // Asks for Si/No confirmation, and Status 9 routes the choice to the saving
                    // branch.
                    return Ok(new Classes.Booti.ChatReturn
					{
						Answers = new List<Classes.Booti.ChatReturn.Message>() { new Classes.Booti.ChatReturn.Message { Text = new Classes.Booti.ChatReturn.Message._Text { Text = Respuesta + "<br>¿Le gustaria realizar el registro?" } } },
						Question = new Classes.Booti.ChatReturn.Entry { List = new Classes.Booti.ChatReturn.Entry._List { Options = new List<Classes.Booti.ChatReturn.Entry._List._Options> { new Classes.Booti.ChatReturn.Entry._List._Options { Value = "Si" }, new Classes.Booti.ChatReturn.Entry._List._Options { Value = "No" } } } },
						Parameters = new Classes.Booti.ChatReturn.Options { Status = 9 }
					});
				}

				else if (Body.Status == 9)
				{
					//Eligio continuar?
					if (Body.Value == "Si")
					{
						//Consultar los datos
						T_Variables VariableCategoria = await _Context.T_Variables.Where(u => u.Nombre == "Categoria" && u.Chat == Body.Chatusername && u.Flow == "Productos_Crear" && u.User == Body.Username).FirstOrDefaultAsync();
						// All answers are read again because this request holds no state from the
						// summary step; only the T_Variables rows connect the two.
						T_Productos_Categorias Categoria = await _Context.T_Productos_Categorias.Where(u => u.Id == VariableCategoria.Numero).FirstOrDefaultAsync();
						T_Variables Nombre = await _Context.T_Variables.Where(u => u.Nombre == "Nombre" && u.Chat == Body.Chatusername && u.Flow == "Productos_Crear" && u.User == Body.Username).FirstOrDefaultAsync();
						T_Variables Descripcion = await _Context.T_Variables.Where(u => u.Nombre == "Descripcion" && u.Chat == Body.Chatusername && u.Flow == "Productos_Crear" && u.User == Body.Username).FirstOrDefaultAsync();
						T_Variables CodigoSat = await _Context.T_Variables.Where(u => u.Nombre == "Codigo_Sat" && u.Chat == Body.Chatusername && u.Flow == "Productos_Crear" && u.User == Body.Username).FirstOrDefaultAsync();
						T_Variables UnidadSat = await _Context.T_Variables.Where(u => u.Nombre == "Unidad_Sat" && u.Chat == Body.Chatusername && u.Flow == "Productos_Crear" && u.User == Body.Username).FirstOrDefaultAsync();
						T_Variables Codigo = await _Context.T_Variables.Where(u => u.Nombre == "Codigo" && u.Chat == Body.Chatusername && u.Flow == "Productos_Crear" && u.User == Body.Username).FirstOrDefaultAsync();
						T_Variables Precio = await _Context.T_Variables.Where(u => u.Nombre == "Precio" && u.Chat == Body.Chatusername && u.Flow == "Productos_Crear" && u.User == Body.Username).FirstOrDefaultAsync();
						T_Variables Estatus = await _Context.T_Variables.Where(u => u.Nombre == "Estatus" && u.Chat == Body.Chatusername && u.Flow == "Productos_Crear" && u.User == Body.Username).FirstOrDefaultAsync();


						//Almacenar el producto
						int EstatusId = 0;
						// The comparison is exact and case-sensitive. "Activo" gives 1, while
						// "Inactivo", "activo" or any other value gives 0.
						if (Estatus.Texto == "Activo")
							EstatusId = 1;

						// Convert.ToDecimal parses the price with the server's current culture, so
						// "150" becomes 150m. Registro takes the server's local time.
						T_Productos NuevoProducto = new T_Productos
						{
							Categoria_Id = Categoria.Id,
							Codigo = Codigo.Texto,
							Codigo_Sat = CodigoSat.Texto,
							Descripcion = Descripcion.Texto,
							Estatus = EstatusId,
							Nombre = Nombre.Texto,
							Precio = Convert.ToDecimal(Precio.Texto),
							Unidad_Sat = UnidadSat.Texto,
							Registro = DateTime.Now
						};
						// The stored T_Variables rows are left in place. A later cycle overwrites
						// them step by step through the upserts above.
						_Context.T_Productos.Add(NuevoProducto);
						// The product is written only here, after an explicit "Si"; none of the
						// earlier steps touch T_Productos.
						await _Context.SaveChangesAsync();


                        //El producto se almaceno, preguntar si le gustaria registrar otro
                        return Ok(new Classes.Booti.ChatReturn
						{
							Answers = new List<Classes.Booti.ChatReturn.Message>() { new Classes.Booti.ChatReturn.Message { Text = new Classes.Booti.ChatReturn.Message._Text { Text = "✅El producto fue guardado exitosamente✅, ¿Le gustaria realizar otro registro?" } } },
							Question = new Classes.Booti.ChatReturn.Entry { List = new Classes.Booti.ChatReturn.Entry._List { Options = new List<Classes.Booti.ChatReturn.Entry._List._Options> { new Classes.Booti.ChatReturn.Entry._List._Options { Value = "Si" }, new Classes.Booti.ChatReturn.Entry._List._Options { Value = "No" } } } },
							Parameters = new Classes.Booti.ChatReturn.Options { Status = 10 }
						});
					}
					else
					{
						// Any value other than exactly "Si", such as "No" or "si", skips the
						// insert and goes straight to the offer of another registration.
						return Ok(new Classes.Booti.ChatReturn
						{
							Answers = new List<Classes.Booti.ChatReturn.Message>() { new Classes.Booti.ChatReturn.Message { Text = new Classes.Booti.ChatReturn.Message._Text { Text = "¿Le gustaria realizar otro registro?" } } },
							Question = new Classes.Booti.ChatReturn.Entry { List = new Classes.Booti.ChatReturn.Entry._List { Options = new List<Classes.Booti.ChatReturn.Entry._List._Options> { new Classes.Booti.ChatReturn.Entry._List._Options { Value = "Si" }, new Classes.Booti.ChatReturn.Entry._List._Options { Value = "No" } } } },
							Parameters = new Classes.Booti.ChatReturn.Options { Status = 10 }
						});
                    }
				}

				else if (Body.Status == 10)
				{
					//Eligio continuar?
					if (Body.Value == "Si")
					{
						//Buscar Categorias de productos
						List<Classes.Booti.ChatReturn.Entry._List._Options> array_categorias = new List<Classes.Booti.ChatReturn.Entry._List._Options>();
						// A "Si" at step 10 repeats step 0's category query and returns Status 1
						// directly, so the next answer is treated as a category.
						List<T_Productos_Categorias> categorias = await _Context.T_Productos_Categorias.OrderBy(u => u.Nombre).ToListAsync();
						// The same Id/name options as step 0 are built here, so step 1 receives
						// the same kind of value whether the flow began fresh or restarted.
						foreach (T_Productos_Categorias categoria in categorias)
							array_categorias.Add(new Classes.Booti.ChatReturn.Entry._List._Options { Value = categoria.Id.ToString(), Text = categoria.Nombre });


						// Anything but "Si" at this step falls to the else branch below, which
						// ends the flow. Any Body.Status outside 0–10 reaches the final return
						// after this chain, which also ends the flow with Status -1.
						return Ok(new Classes.Booti.ChatReturn
						{
							Answers = new List<Classes.Booti.ChatReturn.Message>() { new Classes.Booti.ChatReturn.Message { Text = new Classes.Booti.ChatReturn.Message._Text { Text = "¿Cual es la categoria del producto o servicio?" } } },
							Question = new Classes.Booti.ChatReturn.Entry { List = new Classes.Booti.ChatReturn.Entry._List { Options = array_categorias } },
							Parameters = new Classes.Booti.ChatReturn.Options { Status = 1 }
						});
					}
					else
					{
						//Regresar que el flujo a concluido
						return Ok(new Classes.Booti.ChatReturn
						{
							Answers = new List<Classes.Booti.ChatReturn.Message>() { new Classes.Booti.ChatReturn.Message { Text = new Classes.Booti.ChatReturn.Message._Text { Text = "🙌Flujo finalizado" } } },
							Parameters = new Classes.Booti.ChatReturn.Options { Status = -1 }
						});
                    }
				}

				//Regresar que el flujo a concluido
				return Ok(new Classes.Booti.ChatReturn
				{
					Answers = new List<Classes.Booti.ChatReturn.Message>() { new Classes.Booti.ChatReturn.Message { Text = new Classes.Booti.ChatReturn.Message._Text { Text = "🙌Flujo finalizado" } } },
					Parameters = new Classes.Booti.ChatReturn.Options { Status = -1 }
				});
            }
			catch(Exception e)
			{
				// The exception message is HTML-encoded before it is placed in the chat text.
				// Status -1 ends the flow, so the user starts over from step 0 while the answers
				// stored so far remain in T_Variables.
				return Ok(new Classes.Booti.ChatReturn
				{
					Answers = new List<Classes.Booti.ChatReturn.Message>() { new Classes.Booti.ChatReturn.Message { Text = new Classes.Booti.ChatReturn.Message._Text { Text = "⚠️Ocurrio un error en el flujo⚠️: "+WebUtility.HtmlEncode(e.Message)} } },
					Parameters = new Classes.Booti.ChatReturn.Options { Status = -1 }
				});
			}
        }
    }
}
