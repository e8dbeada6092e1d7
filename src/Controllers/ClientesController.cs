/*
 * Runs a step-by-step chat conversation that collects a new client's data one answer per request,
 * then saves the client. Each POST carries the current step in Body.Status and the user's reply in
 * Body.Value. The response asks the next question and returns the next step number in
 * Parameters.Status, so steps 0 through 9 form a state machine driven by the caller. Replies are
 * kept between requests as T_Variables rows keyed by variable name, Body.Chatusername,
 * Body.Username and the flow name "Clientes_Crear". After confirmation at step 8, those rows
 * become one T_Clientes row plus one T_Clientes_Correos row per email line, and Status -1 marks
 * the end of the flow.
 */
using Facturas.Classes;
using Facturas.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System.Net;
using System.Net.Mail;
using System.Reflection.Metadata;
using System;

namespace Facturas.Controllers
{
    /// <summary>
    /// The route template resolves to api/Clientes and the action template on Crear appends its
    /// name, so the single endpoint is POST api/Clientes/Crear.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class ClientesController : ControllerBase
    {
        /// <summary>
        /// Handles one turn of the conversation. Every branch, including errors, answers with HTTP
        /// 200 and a ChatReturn, so callers must read Parameters.Status rather than the HTTP code
        /// to tell the next step, the end of the flow or a failure.
        /// </summary>
        [HttpPost("[action]")]
        public async Task<IActionResult> Crear([FromBody] Classes.Booti.ChatBody Body)
        {
            // Exceptions from the database, from converting Body.Value, or from null lookups in
            // later steps are turned into a chat message by the catch block instead of
            // propagating.
            try
            {
                // A new context is built on each call and disposed when the using block exits,
                // including through the returns inside it. No tracked entities survive between
                // turns; all state carried across turns lives in T_Variables.
                using (var _context = new FacturasContext())
                {
                    // Step 0 only prompts for the name and stores nothing. It hands back Status 1,
                    // so the next reply is treated as the name. Step 9 with "Si" sends this same
                    // prompt and status to start another client.
                    if (Body.Status == 0)
                        return Ok(new Classes.Booti.ChatReturn
                        {
                            Answers = new List<Classes.Booti.ChatReturn.Message>
                            {
                                new Classes.Booti.ChatReturn.Message
                                {
                                    // The Input.Text question asks for a single-line reply; the
                                    // placeholder is only an example shown to the user and is
                                    // never stored.
                                    Text = new Classes.Booti.ChatReturn.Message._Text
                                    {
                                        Text = "¿Cual es el nombre del cliente?"
                                    }
                                }
                            },
                            Question = new Classes.Booti.ChatReturn.Entry
                            {
                                Input = new Classes.Booti.ChatReturn.Entry._Input
                                {
                                    Text = new Classes.Booti.ChatReturn.Entry._Input._Text
                                    {
                                        Placeholder = "Ejemplo Comercializadora Los Pinos S.A de S.V"
                                    }
                                }
                            },
                            Parameters = new Classes.Booti.ChatReturn.Options
                            {
                                Status = 1
                            }
                        });
                    else if (Body.Status == 1)
                    {
                        // Looks up the saved name for this chat, user and flow. The four-part key
                        // keeps answers apart for two users, or for the same user in two chats.
                        // FirstOrDefaultAsync yields null on the first visit and one matching row
                        // if more than one exists.
                        var VariableNombre = await _context.T_Variables.Where(u => u.Nombre == "Nombre" && u.Chat == Body.Chatusername && u.Flow == "Clientes_Crear" && u.User == Body.Username).FirstOrDefaultAsync();

                        // Upsert: a missing row is created and an existing one is overwritten, so
                        // repeating the step or starting a second client replaces the earlier
                        // answer instead of adding another row.
                        if (VariableNombre == null)
                        {
                            // Text answers go in Texto; only the regime step uses Numero.
                            VariableNombre = new T_Variables
                            {
                                Chat = Body.Chatusername,
                                Nombre = "Nombre",
                                Flow = "Clientes_Crear",
                                User = Body.Username,
                                Texto = Body.Value
                            };
                            // Add only marks the row for insertion; nothing reaches the database
                            // until SaveChangesAsync below.
                            _context.T_Variables.Add(VariableNombre);
                        }
                        else
                            VariableNombre.Texto = Body.Value;

                        // Saving before replying matters: later steps read these rows in new
                        // requests with new contexts, so an unsaved answer would be lost.
                        await _context.SaveChangesAsync();

                        // Returns Status 2, so the next reply is handled as the email list.
                        return Ok(new Classes.Booti.ChatReturn
                        {
                            Answers = new List<Classes.Booti.ChatReturn.Message>
                            {
                                new Classes.Booti.ChatReturn.Message
                                {
                                    // Asks for one or more emails, one per line. Step 8 splits the
                                    // stored text only on newlines, so addresses on the same line
                                    // separated by commas or spaces end up as a single email row.
                                    Text = new Classes.Booti.ChatReturn.Message._Text
                                    {
                                        Text = "¿Cual es el correo del cliente?, puede ser mas de uno, deberan estar separados por renglon"
                                    }
                                }
                            },
                            Question = new Classes.Booti.ChatReturn.Entry
                            {
                                Area = new Classes.Booti.ChatReturn.Entry._Area
                                {
                                    Placeholder = "Ejemplo contacto@lospinos.example\nventas@lospinos.example"
                                }
                            },
                            Parameters = new Classes.Booti.ChatReturn.Options
                            {
                                Status = 2
                            }
                        });
                    }
                    else if (Body.Status == 2)
                    {
                        // Same lookup-and-upsert as for the name, keyed by "Correos". The whole
                        // multi-line text is stored as one value and is not split or checked until
                        // step 8.
                        var VariableCorreos = await _context.T_Variables.Where(u => u.Nombre == "Correos" && u.Chat == Body.Chatusername && u.Flow == "Clientes_Crear" && u.User == Body.Username).FirstOrDefaultAsync();

                        if (VariableCorreos == null)
                        {
                            // The raw reply, newlines included, becomes Texto.
                            VariableCorreos = new T_Variables
                            {
                                Chat = Body.Chatusername,
                                Nombre = "Correos",
                                Flow = "Clientes_Crear",
                                User = Body.Username,
                                Texto = Body.Value
                            };
                            _context.T_Variables.Add(VariableCorreos);
                        }
                        else
                            VariableCorreos.Texto = Body.Value;

                        await _context.SaveChangesAsync();

                        // Moves to step 3, the RFC prompt.
                        return Ok(new Classes.Booti.ChatReturn
                        {
                            Answers = new List<Classes.Booti.ChatReturn.Message>
                            {
                                new Classes.Booti.ChatReturn.Message
                                {
                                    // The RFC is taken as typed; no format or length check is
                                    // applied anywhere in this flow.
                                    Text = new Classes.Booti.ChatReturn.Message._Text
                                    {
                                        Text = "¿Cual es el RFC del cliente?"
                                    }
                                }
                            },
                            Question = new Classes.Booti.ChatReturn.Entry
                            {
                                Input = new Classes.Booti.ChatReturn.Entry._Input
                                {
                                    Text = new Classes.Booti.ChatReturn.Entry._Input._Text
                                    {
                                        Placeholder = "Ejemplo CORO994759XD"
                                    }
                                }
                            },
                            Parameters = new Classes.Booti.ChatReturn.Options
                            {
                                Status = 3
                            }
                        });
                    }
                    else if (Body.Status == 3)
                    {
                        // Stores the RFC under the name "Rfc". The name strings must match exactly
                        // the ones read back at steps 7 and 8, otherwise those reads return null.
                        var VariableRfc = await _context.T_Variables.Where(u => u.Nombre == "Rfc" && u.Chat == Body.Chatusername && u.Flow == "Clientes_Crear" && u.User == Body.Username).FirstOrDefaultAsync();

                        if (VariableRfc == null)
                        {
                            VariableRfc = new T_Variables
                            {
                                Chat = Body.Chatusername,
                                Nombre = "Rfc",
                                Flow = "Clientes_Crear",
                                User = Body.Username,
                                Texto = Body.Value
                            };
                            _context.T_Variables.Add(VariableRfc);
                        }
                        else
                            VariableRfc.Texto = Body.Value;

                        // Persisted before the phone prompt goes out.
                        await _context.SaveChangesAsync();

                        // Next step is 4, the phone number.
                        return Ok(new Classes.Booti.ChatReturn
                        {
                            Answers = new List<Classes.Booti.ChatReturn.Message>
                            {
                                new Classes.Booti.ChatReturn.Message
                                {
                                    // The phone stays text, so leading zeros or symbols such as +
                                    // survive. Step 8 copies it unchanged into
                                    // T_Clientes.Telefono.
                                    Text = new Classes.Booti.ChatReturn.Message._Text
                                    {
                                        Text = "¿Cual es el Telefono del cliente?"
                                    }
                                }
                            },
                            Question = new Classes.Booti.ChatReturn.Entry
                            {
                                Input = new Classes.Booti.ChatReturn.Entry._Input
                                {
                                    Text = new Classes.Booti.ChatReturn.Entry._Input._Text
                                    {
                                        Placeholder = "Ejemplo 3300000000"
                                    }
                                }
                            },
                            Parameters = new Classes.Booti.ChatReturn.Options
                            {
                                Status = 4
                            }
                        });
                    }
                    else if (Body.Status == 4)
                    {
                        // Stores the phone under "Telefono", with the same upsert rules as the
                        // earlier steps.
                        var VariableTelefono = await _context.T_Variables.Where(u => u.Nombre == "Telefono" && u.Chat == Body.Chatusername && u.Flow == "Clientes_Crear" && u.User == Body.Username).FirstOrDefaultAsync();

                        // Null on the first pass for this chat and user; not null when a previous
                        // client's phone is still stored from an earlier run.
                        if (VariableTelefono == null)
                        {
                            VariableTelefono = new T_Variables
                            {
                                Chat = Body.Chatusername,
                                Nombre = "Telefono",
                                Flow = "Clientes_Crear",
                                User = Body.Username,
                                Texto = Body.Value
                            };
                            _context.T_Variables.Add(VariableTelefono);
                        }
                        else
                            VariableTelefono.Texto = Body.Value;

                        await _context.SaveChangesAsync();

                        // Next step is 5, the postal code.
                        return Ok(new Classes.Booti.ChatReturn
                        {
                            Answers = new List<Classes.Booti.ChatReturn.Message>
                            {
                                new Classes.Booti.ChatReturn.Message
                                {
                                    // The postal code is also kept as text and copied as is into
                                    // T_Clientes.Codigo_Postal.
                                    Text = new Classes.Booti.ChatReturn.Message._Text
                                    {
                                        Text = "¿Cual es el Codigo Postal del cliente?"
                                    }
                                }
                            },
                            Question = new Classes.Booti.ChatReturn.Entry
                            {
                                Input = new Classes.Booti.ChatReturn.Entry._Input
                                {
                                    Text = new Classes.Booti.ChatReturn.Entry._Input._Text
                                    {
                                        Placeholder = "Ejemplo 45765"
                                    }
                                }
                            },
                            Parameters = new Classes.Booti.ChatReturn.Options
                            {
                                Status = 5
                            }
                        });
                    }
                    else if (Body.Status == 5)
                    {
                        // Stores the postal code under "Codigo_Postal".
                        var VariableCodigo_Postal = await _context.T_Variables.Where(u => u.Nombre == "Codigo_Postal" && u.Chat == Body.Chatusername && u.Flow == "Clientes_Crear" && u.User == Body.Username).FirstOrDefaultAsync();

                        // A second client in the same chat reuses the row left by the first one.
                        if (VariableCodigo_Postal == null)
                        {
                            VariableCodigo_Postal = new T_Variables
                            {
                                Chat = Body.Chatusername,
                                Nombre = "Codigo_Postal",
                                Flow = "Clientes_Crear",
                                User = Body.Username,
                                Texto = Body.Value
                            };
                            _context.T_Variables.Add(VariableCodigo_Postal);
                        }
                        else
                            VariableCodigo_Postal.Texto = Body.Value;

                        await _context.SaveChangesAsync();

                        // Next step is 6, the address.
                        return Ok(new Classes.Booti.ChatReturn
                        {
                            Answers = new List<Classes.Booti.ChatReturn.Message>
                            {
                                new Classes.Booti.ChatReturn.Message
                                {
                                    Text = new Classes.Booti.ChatReturn.Message._Text
                                    {
                                        Text = "¿Cual es el domicilio del cliente?"
                                    }
                                }
                            },
                            Question = new Classes.Booti.ChatReturn.Entry
                            {
                                Input = new Classes.Booti.ChatReturn.Entry._Input
                                {
                                    Text = new Classes.Booti.ChatReturn.Entry._Input._Text
                                    {
                                        Placeholder = "Ejemplo Av circuito sur, calle los caminos interior 25"
                                    }
                                }
                            },
                            Parameters = new Classes.Booti.ChatReturn.Options
                            {
                                Status = 6
                            }
                        });
                    }
                    else if (Body.Status == 6)
                    {
                        // Stores the address, the last free-text answer, under "Domicilio".
                        var VariableDomicilio = await _context.T_Variables.Where(u => u.Nombre == "Domicilio" && u.Chat == Body.Chatusername && u.Flow == "Clientes_Crear" && u.User == Body.Username).FirstOrDefaultAsync();

                        if (VariableDomicilio == null)
                        {
                            VariableDomicilio = new T_Variables
                            {
                                Chat = Body.Chatusername,
                                Nombre = "Domicilio",
                                Flow = "Clientes_Crear",
                                User = Body.Username,
                                Texto = Body.Value
                            };
                            _context.T_Variables.Add(VariableDomicilio);
                        }
                        else
                            VariableDomicilio.Texto = Body.Value;

                        // The address is saved before the regime catalogue is queried, so a
                        // failure while loading the list still leaves the answer stored.
                        await _context.SaveChangesAsync();

                        //Retornamos la lista
                        var VariableRegimenes_Fiscales = await _context.T_Regimenes_Fiscales.OrderBy(u => u.Clave).ToListAsync();

                        // Builds one selectable option per regime, in order of Clave; an empty
                        // catalogue yields a list with no options.
                        var Options = new List<Classes.Booti.ChatReturn.Entry._List._Options>();

                        // The shown text is "Clave (Regimen)" while the value sent back is the row
                        // Id as a string. For a row with Id 5, Clave "K1" and Regimen "Ejemplo",
                        // the user sees "K1 (Ejemplo)" and step 7 receives "5".
                        foreach (var item in VariableRegimenes_Fiscales)
                            Options.Add(new Classes.Booti.ChatReturn.Entry._List._Options
                            {
                                Text = item.Clave + " (" + item.Regimen + ")",
                                Value = item.Id.ToString()
                            });

                        // The Question uses a List instead of Input, so the reply is one of the
                        // option values; Status 7 follows.
                        return Ok(new Classes.Booti.ChatReturn
                        {
                            Answers = new List<Classes.Booti.ChatReturn.Message>
                            {
                                new Classes.Booti.ChatReturn.Message
                                {
                                    Text = new Classes.Booti.ChatReturn.Message._Text
                                    {
                                        Text = "¿Cual es el regimen fiscal del cliente?"
                                    }
                                }
                            },
                            Question = new Classes.Booti.ChatReturn.Entry
                            {
                                List = new Classes.Booti.ChatReturn.Entry._List
                                {
                                    Options = Options
                                }
                            },
                            Parameters = new Classes.Booti.ChatReturn.Options
                            {
                                Status = 7
                            }
                        });
                    }
                    else if (Body.Status == 7)
                    {
                        // Looks up the stored regime choice under "Regimen".
                        var VariableRegimen = await _context.T_Variables.Where(u => u.Nombre == "Regimen" && u.Chat == Body.Chatusername && u.Flow == "Clientes_Crear" && u.User == Body.Username).FirstOrDefaultAsync();

                        if (VariableRegimen == null)
                        {
                            // The regime is stored in Numero, not Texto. Convert.ToInt32 turns "5"
                            // into 5, turns a null value into 0, and throws a FormatException for
                            // non-numeric text such as "K1", which the catch reports.
                            VariableRegimen = new T_Variables
                            {
                                Chat = Body.Chatusername,
                                Nombre = "Regimen",
                                Flow = "Clientes_Crear",
                                User = Body.Username,
                                Numero = Convert.ToInt32(Body.Value)
                            };
                            _context.T_Variables.Add(VariableRegimen);
                        }
                        else
                            VariableRegimen.Numero = Convert.ToInt32(Body.Value);

                        // Saved before the summary is built, so the stored choice is kept even if
                        // the later reads fail.
                        await _context.SaveChangesAsync();

                        // Resolves the chosen Id back to its catalogue row for display. If no row
                        // has that Id, Regimen_Fiscal is null and reading its Clave below throws,
                        // ending in the catch message with Status -1.
                        var Regimen_Fiscal = await _context.T_Regimenes_Fiscales.Where(u => u.Id == VariableRegimen.Numero).FirstOrDefaultAsync();

                        // Reads back every earlier answer. If a step was never answered for this
                        // chat and user, for example when a caller posts Status 7 directly, the
                        // matching variable is null and the summary below throws, which the catch
                        // reports.
                        var Nombre = await _context.T_Variables.Where(u => u.Nombre == "Nombre" && u.Chat == Body.Chatusername && u.Flow == "Clientes_Crear" && u.User == Body.Username).FirstOrDefaultAsync();
                        // The emails text still holds the raw newline-separated reply here.
                        var Correos = await _context.T_Variables.Where(u => u.Nombre == "Correos" && u.Chat == Body.Chatusername && u.Flow == "Clientes_Crear" && u.User == Body.Username).FirstOrDefaultAsync();
                        var Rfc = await _context.T_Variables.Where(u => u.Nombre == "Rfc" && u.Chat == Body.Chatusername && u.Flow == "Clientes_Crear" && u.User == Body.Username).FirstOrDefaultAsync();
                        var Telefono = await _context.T_Variables.Where(u => u.Nombre == "Telefono" && u.Chat == Body.Chatusername && u.Flow == "Clientes_Crear" && u.User == Body.Username).FirstOrDefaultAsync();
                        var Codigo_Postal = await _context.T_Variables.Where(u => u.Nombre == "Codigo_Postal" && u.Chat == Body.Chatusername && u.Flow == "Clientes_Crear" && u.User == Body.Username).FirstOrDefaultAsync();
                        var Domicilio = await _context.T_Variables.Where(u => u.Nombre == "Domicilio" && u.Chat == Body.Chatusername && u.Flow == "Clientes_Crear" && u.User == Body.Username).FirstOrDefaultAsync();

                        // Each value is HTML-encoded because the message itself uses <br> markup,
                        // so a name like "A<b>" is shown as typed instead of being read as a tag.
                        // Newlines inside the emails text are not turned into <br>.
                        var Resumen = "Los datos del cliente son los siguientes:<br><br>" +
                            "Nombre: " + WebUtility.HtmlEncode(Nombre.Texto) + "<br>" +
                            "Correos: " + WebUtility.HtmlEncode(Correos.Texto) + "<br>" +
                            "Rfc: " + WebUtility.HtmlEncode(Rfc.Texto) + "<br>" +
                            "Telefono: " + WebUtility.HtmlEncode(Telefono.Texto) + "<br>" +
                            "Codigo Postal: " + WebUtility.HtmlEncode(Codigo_Postal.Texto) + "<br>" +
                            "Domicilio: " + WebUtility.HtmlEncode(Domicilio.Texto) + "<br>" +
                            "Regimen: " + WebUtility.HtmlEncode(Regimen_Fiscal.Clave + " (" + Regimen_Fiscal.Regimen + ")");

                        // Asks for confirmation and moves to Status 8; nothing has been written to
                        // T_Clientes yet.
                        return Ok(new Classes.Booti.ChatReturn
                        {
                            Answers = new List<Classes.Booti.ChatReturn.Message>
                            {
                                new Classes.Booti.ChatReturn.Message
                                {
                                    // The question is appended after two <br> so it appears below
                                    // the summary.
                                    Text = new Classes.Booti.ChatReturn.Message._Text
                                    {
                                        Text = Resumen + "<br><br>⚠️¿Esta seguro de realizar el registro?"
                                    }
                                }
                            },
                            Question = new Classes.Booti.ChatReturn.Entry
                            {
                                List = new Classes.Booti.ChatReturn.Entry._List
                                {
                                    Options = new List<Classes.Booti.ChatReturn.Entry._List._Options>
                                    {
                                        new Classes.Booti.ChatReturn.Entry._List._Options
                                        {
                                            // Only Value is set on these options. Step 8 compares
                                            // the returned value with "Si" exactly, so this list
                                            // and that comparison must use the same spelling.
                                            Value = "Si"
                                        },
                                        new Classes.Booti.ChatReturn.Entry._List._Options
                                        {
                                            Value = "No"
                                        }
                                    }
                                }
                            },
                            Parameters = new Classes.Booti.ChatReturn.Options
                            {
                                Status = 8
                            }
                        });
                    }
                    else if (Body.Status == 8)
                    {
                        // Exact, case-sensitive match: "Si" registers the client. Any other value,
                        // including "si", "Sí" or "No", goes to the decline branch.
                        if (Body.Value == "Si")
                        {
                            // Re-reads all seven answers from T_Variables, since no state is kept
                            // in memory between requests. If any is missing, the property reads
                            // below throw before Add is reached, and the catch returns Status -1
                            // with nothing saved.
                            var Nombre = await _context.T_Variables.Where(u => u.Nombre == "Nombre" && u.Chat == Body.Chatusername && u.Flow == "Clientes_Crear" && u.User == Body.Username).FirstOrDefaultAsync();
                            var Correos = await _context.T_Variables.Where(u => u.Nombre == "Correos" && u.Chat == Body.Chatusername && u.Flow == "Clientes_Crear" && u.User == Body.Username).FirstOrDefaultAsync();
                            var Rfc = await _context.T_Variables.Where(u => u.Nombre == "Rfc" && u.Chat == Body.Chatusername && u.Flow == "Clientes_Crear" && u.User == Body.Username).FirstOrDefaultAsync();
                            var Telefono = await _context.T_Variables.Where(u => u.Nombre == "Telefono" && u.Chat == Body.Chatusername && u.Flow == "Clientes_Crear" && u.User == Body.Username).FirstOrDefaultAsync();
                            var Codigo_Postal = await _context.T_Variables.Where(u => u.Nombre == "Codigo_Postal" && u.Chat == Body.Chatusername && u.Flow == "Clientes_Crear" && u.User == Body.Username).FirstOrDefaultAsync();
                            var Domicilio = await _context.T_Variables.Where(u => u.Nombre == "Domicilio" && u.Chat == Body.Chatusername && u.Flow == "Clientes_Crear" && u.User == Body.Username).FirstOrDefaultAsync();
                            // The regime is read from Numero, the Id chosen from step 6's list.
                            var Regimen = await _context.T_Variables.Where(u => u.Nombre == "Regimen" && u.Chat == Body.Chatusername && u.Flow == "Clientes_Crear" && u.User == Body.Username).FirstOrDefaultAsync();

                            // Builds the client from the stored answers; Registro takes the
                            // server's local time through DateTime.Now. Emails are not on this
                            // row; they go to T_Clientes_Correos.
                            var NuevoCliente = new T_Clientes
                            {
                                Codigo_Postal = Codigo_Postal.Texto,
                                Nombre = Nombre.Texto,
                                RegimenFiscal = Convert.ToInt32(Regimen.Numero),
                                Rfc = Rfc.Texto,
                                Telefono = Telefono.Texto,
                                Registro = DateTime.Now,
                                Domicilio = Domicilio.Texto
                            };

                            _context.T_Clientes.Add(NuevoCliente);

                            // This first save inserts the client so that, with a
                            // database-generated key, NuevoCliente.Id is filled in before the
                            // email rows reference it. The two saves are separate, so if the email
                            // save below fails, the client row stays without emails.
                            await _context.SaveChangesAsync();

                            var _Correos = Correos.Texto.Split('\n', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
                            // One row per entry, with no format check and no removal of repeats,
                            // so the same address on two lines becomes two rows.
                            foreach (var item in _Correos)
                            {
                                // Cliente_Id links each email to the client saved above.
                                // Fecha_Registro is read again for each row, so it can differ
                                // slightly from Registro.
                                var Item = new T_Clientes_Correos
                                {
                                    Cliente_Id = NuevoCliente.Id,
                                    Correo = item,
                                    Fecha_Registro = DateTime.Now
                                };
                                _context.T_Clientes_Correos.Add(Item);
                            }

                            // Inserts all email rows in one save. The T_Variables rows are left in
                            // place after registering, and a later run overwrites them step by
                            // step.
                            await _context.SaveChangesAsync();

                            // Offers to register another client; both the Si and No options lead
                            // to Status 9.
                            return Ok(new Classes.Booti.ChatReturn
                            {
                                Answers = new List<Classes.Booti.ChatReturn.Message>
                                {
                                    new Classes.Booti.ChatReturn.Message
                                    {
                                        Text = new Classes.Booti.ChatReturn.Message._Text
                                        {
                                            Text = "✅El registro del cliente fue exitoso, ¿Le gustaria registrar otro cliente?"
                                        }
                                    }
                                },
                                Question = new Classes.Booti.ChatReturn.Entry
                                {
                                    List = new Classes.Booti.ChatReturn.Entry._List
                                    {
                                        Options = new List<Classes.Booti.ChatReturn.Entry._List._Options>
                                        {
                                            new Classes.Booti.ChatReturn.Entry._List._Options
                                            {
                                                Value = "Si"
                                            },
                                            new Classes.Booti.ChatReturn.Entry._List._Options
                                            {
                                                Value = "No"
                                            }
                                        }
                                    }
                                },
                                Parameters = new Classes.Booti.ChatReturn.Options
                                {
                                    Status = 9
                                }
                            });
                        }
                        else
                        {
                            // Declined: nothing is written to T_Clientes, and the stored answers
                            // remain in T_Variables. The reply and next status match the success
                            // branch except for the message.
                            return Ok(new Classes.Booti.ChatReturn
                            {
                                Answers = new List<Classes.Booti.ChatReturn.Message>
                                {
                                    new Classes.Booti.ChatReturn.Message
                                    {
                                        Text = new Classes.Booti.ChatReturn.Message._Text
                                        {
                                            Text = "De acuerdo, no se realizara el registro, ¿Le gustaria registrar otro cliente?"
                                        }
                                    }
                                },
                                Question = new Classes.Booti.ChatReturn.Entry
                                {
                                    List = new Classes.Booti.ChatReturn.Entry._List
                                    {
                                        Options = new List<Classes.Booti.ChatReturn.Entry._List._Options>
                                        {
                                            new Classes.Booti.ChatReturn.Entry._List._Options
                                            {
                                                Value = "Si"
                                            },
                                            new Classes.Booti.ChatReturn.Entry._List._Options
                                            {
                                                Value = "No"
                                            }
                                        }
                                    }
                                },
                                Parameters = new Classes.Booti.ChatReturn.Options
                                {
                                    Status = 9
                                }
                            });
                        }
                    }
                    else if (Body.Status == 9)
                    {
                        // Same exact "Si" test as step 8; anything else ends the flow.
                        if (Body.Value == "Si")
                        {
                            // Restarts at Status 1 directly by sending step 0's prompt itself.
                            // Earlier answers stay stored until each step overwrites them.
                            return Ok(new Classes.Booti.ChatReturn
                            {
                                Answers = new List<Classes.Booti.ChatReturn.Message>
                                {
                                    new Classes.Booti.ChatReturn.Message
                                    {
                                        Text = new Classes.Booti.ChatReturn.Message._Text
                                        {
                                            Text = "¿Cual es el nombre del cliente?"
                                        }
                                    }
                                },
                                Question = new Classes.Booti.ChatReturn.Entry
                                {
                                    Input = new Classes.Booti.ChatReturn.Entry._Input
                                    {
                                        Text = new Classes.Booti.ChatReturn.Entry._Input._Text
                                        {
                                            Placeholder = "Ejemplo Comercializadora Los Pinos S.A de S.V"
                                        }
                                    }
                                },
                                Parameters = new Classes.Booti.ChatReturn.Options
                                {
                                    Status = 1
                                }
                            });
                        }
                        else
                        {
                            // Ends the flow with Status -1 and carries no Question.
                            return Ok(new Classes.Booti.ChatReturn
                            {
                                Answers = new List<Classes.Booti.ChatReturn.Message>
                                {
                                    new Classes.Booti.ChatReturn.Message
                                    {
                                        Text = new Classes.Booti.ChatReturn.Message._Text
                                        {
                                            Text = "🙌Flujo finalizado"
                                        }
                                    }
                                },
                                Parameters = new Classes.Booti.ChatReturn.Options
                                {
                                    Status = -1
                                }
                            });
                        }
                    }
                    else
                    {
                        // Any other status value, including -1 or an out-of-range number, gets the
                        // same closing message and Status -1 without reading or writing any table.
                        return Ok(new Classes.Booti.ChatReturn
                        {
                            Answers = new List<Classes.Booti.ChatReturn.Message>
                            {
                                new Classes.Booti.ChatReturn.Message
                                {
                                    Text = new Classes.Booti.ChatReturn.Message._Text
                                    {
                                        Text = "🙌Flujo finalizado"
                                    }
                                }
                            },
                            Parameters = new Classes.Booti.ChatReturn.Options
                            {
                                Status = -1
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are reported inside the chat with HTTP 200 rather than an error code;
                // ex.Message is shown to the user and Status -1 ends the flow. Answers saved
                // before the failure stay in T_Variables.
                return Ok(new Classes.Booti.ChatReturn
                {
                    Answers = new List<Classes.Booti.ChatReturn.Message>
                    {
                        new Classes.Booti.ChatReturn.Message
                        {
                            Text = new Classes.Booti.ChatReturn.Message._Text
                            {
                                Text = "⚠️Ocurrio un error en el flujo⚠️: " + ex.Message
                            }
                        }
                    },
                    Parameters = new Classes.Booti.ChatReturn.Options
                    {
                        Status = -1
                    }
                });
            }
        }
    }
}
