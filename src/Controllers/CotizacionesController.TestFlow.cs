/*
 * Runs a step-by-step chat conversation that builds a price quote for a customer. Each POST
 * carries a step number in Status and the user's answer in Body.Value, and most replies carry
 * prompt messages, a list or text box for the next answer, and the next step number in
 * Parameters.Status. Between requests the state lives in T_Variables rows keyed by name, chat,
 * user and the flow name "Cotizaciones_Crear": Cliente, Cotizacion, Producto and Producto_Carrito.
 * After a client is chosen (0–1) the user loops through a menu (2) to add items by code (3, 4, 5)
 * or by category (10, 6, 5), remove items (8, 9), cancel (7) or generate a PDF, and the quote's
 * totals are recomputed from its items after each add or removal. Any exception becomes an
 * ordinary reply with the error text and Status -1.
 */
using Facturas.Classes.Booti;
using Facturas.Classes.Cotizaciones;
using Facturas.Models;
using Facturas.Models.Booti;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using static Facturas.Classes.Booti.ChatReturn;
using static Facturas.Classes.Booti.ChatReturn.Entry;
using static Facturas.Classes.Booti.ChatReturn.Entry._Input;
using static Facturas.Classes.Booti.ChatReturn.Entry._List;
using static Facturas.Classes.Booti.ChatReturn.Message;

namespace Facturas.Controllers
{
    public partial class CotizacionesController : ControllerBase
    {
        #region TestFlow
        /// <summary>
        /// Handles one step of the conversation per request. Body.Status says which question the
        /// user is answering, Body.Body holds the answer (Value) and who sent it (Chatusername,
        /// Username). The method replies with the next prompt and the next Status. The caller must
        /// send back the Status from the previous reply, because this method keeps no other record
        /// of which step is current.
        /// </summary>
        [HttpPost("TestFlow")]
        public async Task<IActionResult> TestFlow(FlowModel Body)
        {
            // One context serves the whole request. Every SaveChangesAsync below commits at once,
            // so if a later line throws, the rows already saved stay in the database. The catch at
            // the end only changes the reply.
            try
            {
                using FacturasContext db = new();

                //Se consultan los clientes
                if (Body.Status == 0)
                {
                    //Se hace la consulta
                    List<Classes.Booti.ChatReturn.Entry._List._Options> Opciones = [];
                    // Clients are listed alphabetically. Each option's Value is the client id as
                    // text, which step 1 turns back into a number with Convert.ToInt32. If the
                    // table is empty, the list goes out with no options.
                    var Clientes = await db.T_Clientes.OrderBy(u => u.Nombre).ToListAsync();
                    foreach (var item in Clientes)
                        Opciones.Add(new Classes.Booti.ChatReturn.Entry._List._Options
                        {
                            Value = item.Id.ToString(),
                            Text = item.Nombre,
                        });

                    //Se regresan las opciones
                    return Ok(new ChatReturn
                    {
                        Answers =
                        [
                            new ChatReturn.Message
                            {
                                // This prompt goes with Status 1, so the next request's Value is
                                // expected to be one of the client ids listed above.
                                Text = new ChatReturn.Message._Text
                                {
                                    Text = "¿Cual es el cliente que busca cotizar?"
                                }
                            }
                        ],
                        Question = new ChatReturn.Entry()
                        {
                            List = new()
                            {
                                Options = Opciones
                            }
                        },
                        Parameters = new ChatReturn.Options()
                        {
                            Status = 1
                        }
                    });
                }
                else if (Body.Status == 1)
                {
                    //Se consulta la variable para saber que cliente selecciono
                    var VariableCliente = await db.T_Variables.Where(u =>
                        u.Nombre == "Cliente" &&
                        u.Chat == Body.Body.Chatusername &&
                        u.Flow == "Cotizaciones_Crear" &&
                        u.User == Body.Body.Username
                    ).FirstOrDefaultAsync();

                    //Se guarda los datos sobre a que cliente se le hara la cotizacion
                    if (VariableCliente == null)
                    {
                        // A Cliente variable is created only the first time this chat and user
                        // reach this step. Later runs overwrite Numero on the row found above, so
                        // a restart replaces the client instead of adding a second row. A Value
                        // that is not an integer makes Convert.ToInt32 throw, and the catch block
                        // reports it.
                        VariableCliente = new Models.T_Variables
                        {
                            Chat = Body.Body.Chatusername,
                            Nombre = "Cliente",
                            Flow = "Cotizaciones_Crear",
                            User = Body.Body.Username,

                            Numero = Convert.ToInt32(Body.Body.Value),
                        };
                        // The new row is only tracked here. It reaches the database with the
                        // SaveChangesAsync that follows, together with the updated Numero when the
                        // row already existed.
                        db.T_Variables.Add(VariableCliente);
                    }
                    else
                        VariableCliente.Numero = Convert.ToInt32(Body.Body.Value);

                    //Se guardan los cambios
                    await db.SaveChangesAsync();

                    //Se consulta la variable de cotizacion existente
                    var Variable = await db.T_Variables.Where(u =>
                        u.Nombre == "Cotizacion" &&
                        u.Chat == Body.Body.Chatusername &&
                        u.Flow == "Cotizaciones_Crear" &&
                        u.User == Body.Body.Username
                    ).FirstOrDefaultAsync();

                    //Se guarda la variable de la cotizacion
                    if (Variable == null)
                    {
                        // The Cotizacion variable is created or reset to 0 before the quote
                        // lookup. It holds a real quote id only after the lookup or insert below
                        // sets Numero, and the save at the end of this step writes that id.
                        Variable = new Models.T_Variables
                        {
                            Chat = Body.Body.Chatusername,
                            Nombre = "Cotizacion",
                            Flow = "Cotizaciones_Crear",
                            User = Body.Body.Username,

                            Numero = 0,
                        };
                        // The Cotizacion variable is the shared pointer to the quote. Steps 2, 5,
                        // 7 and 9 all read its Numero to find the quote or its items, so this row
                        // must exist before the menu is shown.
                        db.T_Variables.Add(Variable);
                    }
                    else
                        Variable.Numero = 0;

                    //Se guardan los cambios
                    await db.SaveChangesAsync();

                    //Se consulta si el cliente seleccionado ya tiene alguna cotizacion existente
                    var Consulta = await db.T_Cotizaciones.Where(u =>
                        u.Cliente_Id == Convert.ToInt32(VariableCliente.Numero) &&
                        u.Estatus == 0
                    ).FirstOrDefaultAsync();

                    //Se valida si la consulta existe asignar el numero, si existe si no lo crea
                    if (Consulta != null)
                        Variable.Numero = Consulta.Id;
                    else
                    {
                        // A new quote starts with Estatus 0, zero Iva, Subtotal and Total, an
                        // empty comment, and the local current time as Registro. Steps 5 and 9
                        // fill in the amounts later by summing its items.
                        Consulta = new Models.T_Cotizaciones()
                        {
                            Cliente_Id = Convert.ToInt32(VariableCliente.Numero),
                            Registro = DateTime.Now,
                            Estatus = 0,
                            Iva = 0,
                            Subtotal = 0,
                            Total = 0,

                            Comentarios = "",
                        };
                        // The insert is saved here, before Consulta.Id is read on the next lines.
                        // Variable.Numero is copied from the Id the entity carries after the save,
                        // and the outer SaveChangesAsync then writes that number to the variable
                        // row.
                        db.T_Cotizaciones.Add(Consulta);

                        //Se guardan los cambios
                        await db.SaveChangesAsync();

                        //Se actualiza la variable con la nieva cotizacion
                        Variable.Numero = Consulta.Id;
                    }

                    //Se guardan los cambios de la variable
                    await db.SaveChangesAsync();

                    //Se consultan los productos que hay en la cotizacion
                    var Productos = await db.T_Cotizaciones_Articulos.Where(u =>
                        u.Cotizacion_Id == Consulta.Id
                    ).AnyAsync();

                    //Se regresan las opciones de que se quiere realizar en la cotizacion
                    List<Classes.Booti.ChatReturn.Entry._List._Options> Opciones =
                    [
                        new Classes.Booti.ChatReturn.Entry._List._Options
                        {
                        // Menu options set only Value, and step 2 compares Body.Value with these
                        // exact strings. Renaming an option here means renaming the matching
                        // comparison in step 2, or the answer falls through to the branch that
                        // just shows the menu again.
                        Value = "Agregar producto"
                    }
                    ];
                    // Removing or generating makes sense only once the quote has at least one
                    // item. A new or emptied quote therefore offers just "Agregar producto" and
                    // "Cancelar cotizacion", while a quote with items gets all four options in
                    // that order.
                    if (Productos)
                    {
                        Opciones.Add(new Classes.Booti.ChatReturn.Entry._List._Options
                        {
                            Value = "Eliminar producto"
                        });
                        // "Generar cotizacion" leads to the PDF branch of step 2, which calls
                        // Cotizaciones.GenerarPdf with the quote id from the Cotizacion variable.
                        Opciones.Add(new Classes.Booti.ChatReturn.Entry._List._Options
                        {
                            Value = "Generar cotizacion"
                        });
                    }
                    // Cancelling is offered whether the quote is empty or not. It is always last
                    // in the list.
                    Opciones.Add(new Classes.Booti.ChatReturn.Entry._List._Options
                    {
                        Value = "Cancelar cotizacion"
                    });

                    // Status 2 makes the next request go to the menu dispatcher. Steps 2, 5, 7 and
                    // 9 all return to it, which is what keeps the add, remove and cancel actions
                    // running as a loop.
                    return Ok(new ChatReturn
                    {
                        Answers =
                        [
                            new ChatReturn.Message
                            {
                                // This same prompt text is reused in several places that redisplay
                                // the menu. Only the success messages in steps 5 and 9 and the
                                // "No" answer in step 9 change the wording.
                                Text = new ChatReturn.Message._Text
                                {
                                    Text = "Por favor, seleccione una opcion del listado de abajo"
                                }
                            }
                        ],
                        Question = new ChatReturn.Entry()
                        {
                            List = new()
                            {
                                Options = Opciones
                            }
                        },
                        Parameters = new ChatReturn.Options()
                        {
                            Status = 2
                        }
                    });
                }
                else if (Body.Status == 2)
                {
                    //Si es agregar producto se pasa al siguiente paso donde se consultara por codigo o por seleccion
                    if (Body.Body.Value == "Agregar producto")
                        return Ok(new ChatReturn
                        {
                            Answers =
                            [
                                new ChatReturn.Message
                                {
                                    // Choosing "Agregar producto" only asks how the product will
                                    // be found. No database work happens until step 3 receives the
                                    // answer.
                                    Text = new ChatReturn.Message._Text
                                    {
                                        Text = "Por favor, seleccione una opcion del listado de abajo"
                                    }
                                }
                            ],
                            Question = new ChatReturn.Entry()
                            {
                                List = new()
                                {
                                    Options = new()
                                    {
                                        new Classes.Booti.ChatReturn.Entry._List._Options
                                        {
                                            // "Codigo" and "Seleccion" are matched literally in
                                            // step 3. A code search goes on to step 4, and a
                                            // category list goes on to step 10.
                                            Value = "Codigo"
                                        },
                                        new Classes.Booti.ChatReturn.Entry._List._Options
                                        {
                                            Value = "Seleccion"
                                        }
                                    },
                                }
                            },
                            Parameters = new ChatReturn.Options()
                            {
                                Status = 3
                            }
                        });

                    //Si se cancela la cotizacion se pide confirmacion
                    else if (Body.Body.Value == "Cancelar cotizacion")
                        return Ok(new ChatReturn
                        {
                            Answers =
                            [
                                new ChatReturn.Message
                                {
                                    // Cancelling needs a confirmation first. Nothing is deleted
                                    // here, and step 7 deletes the quote only when the answer is
                                    // exactly "Si".
                                    Text = new ChatReturn.Message._Text
                                    {
                                        Text = "¿Esta seguro de cancelar la cotizacion?"
                                    }
                                }
                            ],
                            Question = new ChatReturn.Entry()
                            {
                                List = new()
                                {
                                    Options = new()
                                    {
                                        new Classes.Booti.ChatReturn.Entry._List._Options
                                        {
                                            // Any answer other than "Si" in step 7, including
                                            // "No", returns the user to the menu without deleting
                                            // anything.
                                            Value = "Si"
                                        },
                                        new Classes.Booti.ChatReturn.Entry._List._Options
                                        {
                                            Value = "No"
                                        }
                                    },
                                }
                            },
                            Parameters = new ChatReturn.Options()
                            {
                                Status = 7
                            }
                        });

                    //Se consulta los productos de la cotizacion y se deja que el cliente seleccione el producto que quiera eliminar
                    else if (Body.Body.Value == "Eliminar producto")
                    {
                        //Se consulta la variable de cotizacion existente
                        var VariableCotizacion = await db.T_Variables.Where(u =>
                            u.Nombre == "Cotizacion" &&
                            u.Chat == Body.Body.Chatusername &&
                            u.Flow == "Cotizaciones_Crear" &&
                            u.User == Body.Body.Username
                        ).FirstOrDefaultAsync();

                        //Se consultan los productos que hay en la cotizacion
                        var Articulos = await db.T_Cotizaciones_Articulos.Where(u =>
                            u.Cotizacion_Id == VariableCotizacion.Numero
                        ).ToListAsync();

                        //Se regresan los productos de la cotizacion a elegir
                        List<Classes.Booti.ChatReturn.Entry._List._Options> Opciones = [];
                        // Each item's product is fetched one query at a time so its name can be
                        // shown. The option Value is the item's own Id, not the product Id, which
                        // is what step 8 stores in Producto_Carrito and step 9 deletes. For an
                        // item with quantity 3, the text reads "3-" followed by the product name.
                        foreach (var item in Articulos)
                        {
                            //Se obtiene la informacion del producto
                            var Producto = await db.T_Productos.Where(u =>
                                u.Id == item.Producto_Id
                            ).FirstOrDefaultAsync();

                            //Se agrega el producto a la lista de opciones
                            Opciones.Add(new Classes.Booti.ChatReturn.Entry._List._Options
                            {
                                Value = item.Id.ToString(),
                                Text = $"{item.Cantidad}-{Producto.Nombre}"
                            });
                        }

                        //Se regresan las opciones
                        return Ok(new ChatReturn
                        {
                            Answers =
                            [
                                new ChatReturn.Message
                                {
                                    // Status 8 makes the next request store the chosen item id and
                                    // ask for a confirmation, so nothing is removed by this
                                    // selection alone.
                                    Text = new ChatReturn.Message._Text
                                    {
                                        Text = "Por favor, seleccione el producto que busca eliminar"
                                    }
                                }
                            ],
                            Question = new ChatReturn.Entry()
                            {
                                List = new()
                                {
                                    Options = Opciones
                                }
                            },
                            Parameters = new ChatReturn.Options()
                            {
                                Status = 8
                            }
                        });
                    }

                    //Se obtienen los productos de la cotizacion y se generar la cotizacion
                    else if (Body.Body.Value == "Generar cotizacion")
                    {
                        //Se consulta la variable de cotizacion existente
                        var Variable = await db.T_Variables.Where(u =>
                            u.Nombre == "Cotizacion" &&
                            u.Chat == Body.Body.Chatusername &&
                            u.Flow == "Cotizaciones_Crear" &&
                            u.User == Body.Body.Username
                        ).FirstOrDefaultAsync();

                        //Se genera la cotizacion
                        var Bytes = await Cotizaciones.GenerarPdf(Variable.Numero, db);

                        //Se regresa el success
                        return Ok(new ChatReturn
                        {
                            Answers =
                            [
                                new ChatReturn.Message
                                {
                                    // A successful generation sends three messages in order: the
                                    // confirmation text, the PDF bytes from GenerarPdf, and a
                                    // question about starting again. The file name adds the local
                                    // current time as a 14-digit year-to-second stamp, so names
                                    // differ between generations made in different seconds.
                                    Text = new ChatReturn.Message._Text
                                    {
                                        Text = "La cotizacion se genero exitosamente, a continuacion puede descargarla en pdf"
                                    }
                                },
                                new ChatReturn.Message
                                {
                                    Pdf = new ChatReturn.Message._Pdf
                                    {
                                        Content = Bytes,
                                        FileName = $"Cotizacion_{DateTime.Now.ToString("yyyyMMddHHmmss")}.pdf"
                                    }
                                },
                                new ChatReturn.Message
                                {
                                    Text = new ChatReturn.Message._Text
                                    {
                                        Text = "¿Le gustaria generar otra cotizacion?"
                                    }
                                }
                            ],
                            Question = new ChatReturn.Entry()
                            {
                                List = new()
                                {
                                    Options = new()
                                    {
                                        new Classes.Booti.ChatReturn.Entry._List._Options
                                        {
                                            // The Si/No answer goes to step 11. There, "Si"
                                            // restarts at the client list, and any other answer
                                            // ends the flow with Status -1. This reply also sets
                                            // Helper.Remove to true.
                                            Value = "Si"
                                        },
                                        new Classes.Booti.ChatReturn.Entry._List._Options
                                        {
                                            Value = "No"
                                        }
                                    },
                                }
                            },
                            Helper = new ChatReturn.Tools
                            {
                                Remove = true
                            },
                            Parameters = new ChatReturn.Options()
                            {
                                Status = 11
                            }
                        });
                    }
                    else
                    {
                        //Se consulta la variable de cotizacion existente
                        var VariableCotizacion = await db.T_Variables.Where(u =>
                            u.Nombre == "Cotizacion" &&
                            u.Chat == Body.Body.Chatusername &&
                            u.Flow == "Cotizaciones_Crear" &&
                            u.User == Body.Body.Username
                        ).FirstOrDefaultAsync();

                        //Se consultan los productos que hay en la cotizacion
                        var Productos = await db.T_Cotizaciones_Articulos.Where(u =>
                            u.Cotizacion_Id == VariableCotizacion.Numero
                        ).AnyAsync();

                        //Se regresan las opciones de que se quiere realizar en la cotizacion
                        List<Classes.Booti.ChatReturn.Entry._List._Options> Opciones =
                        [
                            new Classes.Booti.ChatReturn.Entry._List._Options
                            {
                                // The fallback menu follows the same rule as step 1. Items must
                                // exist for "Eliminar producto" and "Generar cotizacion" to
                                // appear.
                                Value = "Agregar producto"
                            }
                        ];
                        // Productos comes from AnyAsync against the quote id in the Cotizacion
                        // variable. An empty quote shows the two-option menu.
                        if (Productos)
                        {
                            Opciones.Add(new Classes.Booti.ChatReturn.Entry._List._Options
                            {
                                Value = "Eliminar producto"
                            });
                            Opciones.Add(new Classes.Booti.ChatReturn.Entry._List._Options
                            {
                                Value = "Generar cotizacion"
                            });
                        }
                        Opciones.Add(new Classes.Booti.ChatReturn.Entry._List._Options
                        {
                            Value = "Cancelar cotizacion"
                        });

                        // Status 2 keeps the user at the menu. Repeating an unrecognized answer
                        // any number of times loops here without changing data.
                        return Ok(new ChatReturn
                        {
                            Answers =
                            [
                                new ChatReturn.Message
                                {
                                    Text = new ChatReturn.Message._Text
                                    {
                                        Text = "Por favor, seleccione una opcion del listado de abajo"
                                    }
                                }
                            ],
                            Question = new ChatReturn.Entry()
                            {
                                List = new()
                                {
                                    Options = Opciones
                                }
                            },
                            Parameters = new ChatReturn.Options()
                            {
                                Status = 2
                            }
                        });
                    }
                }
                else if (Body.Status == 3)
                {
                    //Se consulta por codigo del producto
                    if (Body.Body.Value == "Codigo")
                        return Ok(new ChatReturn
                        {
                            Answers =
                            [
                                new ChatReturn.Message
                                {
                                    // "Codigo" switches from a list to a free-text box. The typed
                                    // text arrives in step 4 and is matched exactly against
                                    // T_Productos.Codigo.
                                    Text = new ChatReturn.Message._Text
                                    {
                                        Text = "Por favor, escribe el codigo del producto"
                                    }
                                }
                            ],
                            Question = new ChatReturn.Entry()
                            {
                                Input = new()
                                {
                                    Text = new()
                                    {
                                        Placeholder = "Ejemplo: H87MED"
                                    }
                                },
                            },
                            Parameters = new ChatReturn.Options()
                            {
                                Status = 4
                            }
                        });

                    //Se consulta por seleccion
                    else if (Body.Body.Value == "Seleccion")
                    {
                        //Se ejecuta la consulta
                        List<Classes.Booti.ChatReturn.Entry._List._Options> Opciones = [];
                        // Categories are listed by name, and the option Value is the category id
                        // as text. Step 10 converts it with Convert.ToInt32 to filter products.
                        var Categorias = await db.T_Productos_Categorias.OrderBy(u => u.Nombre).ToListAsync();
                        foreach (var item in Categorias)
                            Opciones.Add(new Classes.Booti.ChatReturn.Entry._List._Options
                            {
                                Value = item.Id.ToString(),
                                Text = item.Nombre
                            });

                        //Se regresan las opciones
                        return Ok(new ChatReturn
                        {
                            Answers =
                            [
                                new ChatReturn.Message
                                {
                                    Text = new ChatReturn.Message._Text
                                    {
                                        Text = "Por favor, seleccione una categoria del listado"
                                    }
                                }
                            ],
                            Question = new ChatReturn.Entry()
                            {
                                List = new()
                                {
                                    Options = Opciones
                                }
                            },
                            Parameters = new ChatReturn.Options()
                            {
                                Status = 10
                            }
                        });
                    }
                    else
                        return Ok(new ChatReturn
                        {
                            Answers =
                            [
                                new ChatReturn.Message
                                {
                                    // Anything other than "Codigo" or "Seleccion" asks the same
                                    // question again with Status 3, so the user cannot leave this
                                    // step without choosing one of them.
                                    Text = new ChatReturn.Message._Text
                                    {
                                        Text = "Por favor, seleccione una opcion del listado de abajo"
                                    }
                                }
                            ],
                            Question = new ChatReturn.Entry()
                            {
                                List = new()
                                {
                                    Options = new()
                                    {
                                        new Classes.Booti.ChatReturn.Entry._List._Options
                                        {
                                            Value = "Codigo"
                                        },
                                        new Classes.Booti.ChatReturn.Entry._List._Options
                                        {
                                            Value = "Seleccion"
                                        }
                                    },
                                }
                            },
                            Parameters = new ChatReturn.Options()
                            {
                                Status = 3
                            }
                        });
                }
                else if (Body.Status == 4)
                {
                    //Se consulta el producto
                    var Consulta = await db.T_Productos.Where(u =>
                        u.Codigo == Body.Body.Value
                    ).FirstOrDefaultAsync();

                    //Se valida que el producto exista
                    if (Consulta == null)
                        return Ok(new ChatReturn
                        {
                            Answers =
                            [
                                new ChatReturn.Message
                                {
                                    // An unknown code keeps the user at step 4 with the same text
                                    // box, so they can retype as often as needed. The Producto
                                    // variable is not touched.
                                    Text = new ChatReturn.Message._Text
                                    {
                                        Text = "El codigo no se encontro, Por favor, escribe el codigo del producto"
                                    }
                                }
                            ],
                            Question = new ChatReturn.Entry()
                            {
                                Input = new()
                                {
                                    Text = new()
                                    {
                                        Placeholder = "Ejemplo: H87MED"
                                    }
                                },
                            },
                            Parameters = new ChatReturn.Options()
                            {
                                Status = 4
                            }
                        });

                    //Se consulta la variable que almacena el codigo del producto
                    var Variable = await db.T_Variables.Where(u =>
                        u.Nombre == "Producto" &&
                        u.Chat == Body.Body.Chatusername &&
                        u.Flow == "Cotizaciones_Crear" &&
                        u.User == Body.Body.Username
                    ).FirstOrDefaultAsync();

                    //Se guarda el producto seleccionado
                    if (Variable == null)
                    {
                        // The Producto variable remembers which product the next step's quantity
                        // applies to. Step 6 writes the same variable, so both the code path and
                        // the category path end at step 5 with the same state.
                        Variable = new Models.T_Variables
                        {
                            Chat = Body.Body.Chatusername,
                            Nombre = "Producto",
                            Flow = "Cotizaciones_Crear",
                            User = Body.Body.Username,

                            Numero = Consulta.Id
                        };
                        db.T_Variables.Add(Variable);
                    }
                    else
                        Variable.Numero = Consulta.Id;

                    //Se guardan los cambios
                    await db.SaveChangesAsync();

                    //Se realiza la peticion para que ingrese la cantidad que se cotizara
                    return Ok(new ChatReturn
                    {
                        Answers =
                        [
                            new ChatReturn.Message
                            {
                                // Status 5 means the next Value is the quantity. Step 5 reads it
                                // as a double for the amounts and as an int for the stored item
                                // Cantidad.
                                Text = new ChatReturn.Message._Text
                                {
                                    Text = "¿Cual es la cantidad que se cotizara para el articulo?"
                                }
                            }
                        ],
                        Question = new ChatReturn.Entry()
                        {
                            Input = new()
                            {
                                Text = new()
                                {
                                    Placeholder = "Ejemplo: 6"
                                }
                            },
                        },
                        Parameters = new ChatReturn.Options()
                        {
                            Status = 5
                        }
                    });
                }
                else if (Body.Status == 5)
                {
                    //Se consulta el iva de la configuracion
                    var Configuracion = await db.T_Parametros.Where(u =>
                        u.Nombre == "Iva"
                    ).FirstOrDefaultAsync();

                    //Se consulta la variable de cotizacion
                    var VariableCotizacion = await db.T_Variables.Where(u =>
                        u.Nombre == "Cotizacion" &&
                        u.Chat == Body.Body.Chatusername &&
                        u.Flow == "Cotizaciones_Crear" &&
                        u.User == Body.Body.Username
                    ).FirstOrDefaultAsync();

                    //Se consulta la variable del producto
                    var VariableProducto = await db.T_Variables.Where(u =>
                        u.Nombre == "Producto" &&
                        u.Chat == Body.Body.Chatusername &&
                        u.Flow == "Cotizaciones_Crear" &&
                        u.User == Body.Body.Username
                    ).FirstOrDefaultAsync();

                    //Se obtiene el precio promedio del producto
                    var Producto = await db.T_Productos.Where(u =>
                        u.Id == VariableProducto.Numero
                    ).FirstOrDefaultAsync();

                    //Se calculan los totales del producto
                    double PrecioPromedio = Convert.ToDouble(Producto.Precio);
                    // The quantity is parsed twice, here as a double and later as an int for
                    // Cantidad. A value such as "2.5" passes this line but makes Convert.ToInt32
                    // throw before the item is added, and the catch reports the error.
                    double Cantidad = Convert.ToDouble(Body.Body.Value);
                    // The "Iva" parameter holds a whole percentage. For example, a Numero of 16
                    // gives 0.16. This step needs that T_Parametros row to exist.
                    double Porcentaje = Convert.ToDouble(Configuracion.Numero) / 100;
                    // The product's Precio is treated as tax-inclusive. The line total is simply
                    // price times quantity, and the tax is backed out of it on the next line.
                    double Total = PrecioPromedio * Cantidad;
                    // The line subtotal removes the tax from the total. For example, Precio 116,
                    // quantity 3 and Iva 16 give Total 348 and Subtotal 348 / 1.16 = 300, and step
                    // 5 later records the 48 difference as the quote's Iva.
                    double Subtotal = Total / (1 + Porcentaje);

                    //Se consulta la cotizacion
                    var Cotizacion = await db.T_Cotizaciones.Where(u =>
                        u.Id == VariableCotizacion.Numero
                    ).FirstOrDefaultAsync();

                    //Se consulta el cliente de la cotizacion
                    var Cliente = await db.T_Clientes.Where(u =>
                        u.Id == Cotizacion.Cliente_Id
                    ).FirstOrDefaultAsync();

                    //Se guarda el producto en la cotizacion
                    db.T_Cotizaciones_Articulos.Add(new T_Cotizaciones_Articulos
                    {
                        Cantidad = Convert.ToInt32(Body.Body.Value),
                        Cotizacion_Id = Cotizacion.Id,
                        Precio = Producto.Precio,
                        Producto_Id = Producto.Id,
                        Subtotal = Convert.ToDecimal(Subtotal),
                        Total = Convert.ToDecimal(Total),
                    });

                    //Se guardan los cambios
                    await db.SaveChangesAsync();

                    //Se consultan los productos de la cotizacion
                    var Articulos = await db.T_Cotizaciones_Articulos.Where(u =>
                        u.Cotizacion_Id == Cotizacion.Id
                    ).ToListAsync();

                    //Se calculan los totales de la cotizacion
                    Cotizacion.Subtotal = Articulos.Select(u => u.Subtotal).Sum();
                    // Quote totals are rebuilt from every stored item rather than by adding the
                    // new line to the old totals. The item saved just above must already be in the
                    // database for this query to include it.
                    Cotizacion.Total = Articulos.Select(u => u.Total).Sum();
                    // Iva is derived last, from the two sums just set. Continuing the example, a
                    // single item with Total 348 and Subtotal 300 gives Iva 48.
                    Cotizacion.Iva = Cotizacion.Total - Cotizacion.Subtotal;

                    //Se guardan los cambios de la cotizacion
                    await db.SaveChangesAsync();

                    //Se arma el resumen de la cotizacion y de sus productos
                    List<ChatReturn.Tools.Toolkit> Toolkits =
                    [
                        new ChatReturn.Tools.Toolkit
                        {
                            // The first summary card shows the quote number, client, totals and
                            // item count, using <br> tags as line breaks.
                            Text = new ChatReturn.Tools.Toolkit._Text
                            {
                                Text = $"Cotizacion #: {Cotizacion.Id}<br>Cliente: {Cliente.Nombre}<br>Total: ${Cotizacion.Total}<br>Subtotal: ${Cotizacion.Subtotal}<br>Iva: ${Cotizacion.Iva}<br>Productos: {Articulos.Count}"
                            }
                        }
                    ];
                    // One card per item is added, newest first by descending Id, so the item just
                    // added appears at the top. Each card fetches its product name separately and
                    // shows quantity, name and line total.
                    foreach (var item in Articulos.OrderByDescending(u => u.Id).ToList())
                    {
                        //Se obtiene la informacion del producto
                        var ProductoArticulo = await db.T_Productos.Where(u =>
                            u.Id == item.Producto_Id
                        ).FirstOrDefaultAsync();

                        // The text for an item looks like "3-Name ($348)" in the example above. A
                        // trailing <br> is included in each card's text.
                        Toolkits.Add(new ChatReturn.Tools.Toolkit
                        {
                            Text = new ChatReturn.Tools.Toolkit._Text
                            {
                                Text = $"{item.Cantidad}-{ProductoArticulo.Nombre} (${item.Total})<br>"
                            }
                        });
                    }

                    //Se regresan las opciones de que se quiere realizar en la cotizacion
                    List<Classes.Booti.ChatReturn.Entry._List._Options> Opciones =
                    [
                        new Classes.Booti.ChatReturn.Entry._List._Options
                        {
                        // No existence check is needed here, because an item was just saved. The
                        // full four-option menu is built unconditionally.
                        Value = "Agregar producto"
                    }
                    ];
                    // "Eliminar producto" is always offered after an add, since the quote now has
                    // at least one item.
                    Opciones.Add(new Classes.Booti.ChatReturn.Entry._List._Options
                    {
                        Value = "Eliminar producto"
                    });
                    // "Generar cotizacion" is offered for the same reason. The quote's totals were
                    // already saved above, before this reply is built.
                    Opciones.Add(new Classes.Booti.ChatReturn.Entry._List._Options
                    {
                        Value = "Generar cotizacion"
                    });
                    // The cancel option keeps its last place in the list, as in every other menu
                    // this method builds.
                    Opciones.Add(new Classes.Booti.ChatReturn.Entry._List._Options
                    {
                        Value = "Cancelar cotizacion"
                    });

                    // The reply returns to the menu with Status 2. It also sends a hint with the
                    // running total and item count, and the summary cards as Helper.Toolkits, with
                    // Remove set to true.
                    return Ok(new ChatReturn
                    {
                        Answers =
                        [
                            new ChatReturn.Message
                            {
                                // The success text is combined with the menu prompt, so the user
                                // can go straight on to the next action.
                                Text = new ChatReturn.Message._Text
                                {
                                    Text = "✅El producto fue agregado exitosamente✅, Por favor, seleccione una opcion del listado de abajo"
                                }
                            }
                        ],
                        Question = new ChatReturn.Entry()
                        {
                            List = new()
                            {
                                Options = Opciones
                            }
                        },
                        Hint = new ChatReturn.Tooltip
                        {
                            Text = new ChatReturn.Tooltip._Text
                            {
                                Text = $"Total: ${Cotizacion.Total} ({Articulos.Count} articulos)"
                            }
                        },
                        Helper = new ChatReturn.Tools
                        {
                            Toolkits = Toolkits,
                            Remove = true
                        },
                        Parameters = new ChatReturn.Options()
                        {
                            Status = 2
                        }
                    });
                }
                else if (Body.Status == 6)
                {
                    //Se consulta el producto
                    var Consulta = await db.T_Productos.Where(u =>
                        u.Id == Convert.ToInt32(Body.Body.Value)
                    ).FirstOrDefaultAsync();

                    //Se consulta la variable que almacena el codigo del producto
                    var Variable = await db.T_Variables.Where(u =>
                        u.Nombre == "Producto" &&
                        u.Chat == Body.Body.Chatusername &&
                        u.Flow == "Cotizaciones_Crear" &&
                        u.User == Body.Body.Username
                    ).FirstOrDefaultAsync();

                    //Se guarda el producto seleccionado
                    if (Variable == null)
                    {
                        // This stores the product exactly as step 4 does. A missing product leaves
                        // Consulta null, and reading Consulta.Id throws, which the catch reports.
                        Variable = new Models.T_Variables
                        {
                            Chat = Body.Body.Chatusername,
                            Nombre = "Producto",
                            Flow = "Cotizaciones_Crear",
                            User = Body.Body.Username,

                            Numero = Consulta.Id
                        };
                        db.T_Variables.Add(Variable);
                    }
                    else
                        Variable.Numero = Consulta.Id;

                    //Se guardan los cambios
                    await db.SaveChangesAsync();

                    //Se realiza la peticion para que ingrese la cantidad que se cotizara
                    return Ok(new ChatReturn
                    {
                        Answers =
                        [
                            new ChatReturn.Message
                            {
                                // This prompt is the same as step 4's, so both ways of choosing a
                                // product continue at step 5.
                                Text = new ChatReturn.Message._Text
                                {
                                    Text = "¿Cual es la cantidad que se cotizara para el articulo?"
                                }
                            }
                        ],
                        Question = new ChatReturn.Entry()
                        {
                            Input = new()
                            {
                                Text = new()
                                {
                                    Placeholder = "Ejemplo: 6"
                                }
                            },
                        },
                        Parameters = new ChatReturn.Options()
                        {
                            Status = 5
                        }
                    });
                }
                else if (Body.Status == 7)
                {
                    //Se confirma si se quiere cancelar la cotizacion o no
                    if (Body.Body.Value == "Si")
                    {
                        //Se consulta la variable de cotizacion existente
                        var VariableCotizacion = await db.T_Variables.Where(u =>
                            u.Nombre == "Cotizacion" &&
                            u.Chat == Body.Body.Chatusername &&
                            u.Flow == "Cotizaciones_Crear" &&
                            u.User == Body.Body.Username
                        ).FirstOrDefaultAsync();

                        //Se consulta la cotizacion
                        var Cotizacion = await db.T_Cotizaciones.Where(u =>
                            u.Id == VariableCotizacion.Numero
                        ).FirstOrDefaultAsync();

                        //Se elimnan los productos de la cotizacion
                        await db.T_Cotizaciones_Articulos.Where(u =>
                            u.Cotizacion_Id == Cotizacion.Id
                        ).ExecuteDeleteAsync();

                        //Se elimina la cotizacion
                        db.T_Cotizaciones.Remove(Cotizacion);

                        //Se guardan los cambios
                        await db.SaveChangesAsync();

                        // After a cancel, the Cotizacion variable still holds the deleted id.
                        // Answering "Si" goes to step 11 and then step 1, which resets that
                        // variable before the menu is shown again.
                        return Ok(new ChatReturn
                        {
                            Answers =
                            [
                                new ChatReturn.Message
                                {
                                    // The confirmation and the restart question share one message.
                                    // Its Si/No answer is handled by step 11.
                                    Text = new ChatReturn.Message._Text
                                    {
                                        Text = "✅La cotizacion se cancelo correctamente✅, ¿Le gustaria realizar otra cotizacion?"
                                    }
                                }
                            ],
                            Question = new ChatReturn.Entry()
                            {
                                List = new()
                                {
                                    Options = new()
                                    {
                                        new Classes.Booti.ChatReturn.Entry._List._Options
                                        {
                                            // The Si/No options use the same literal strings that
                                            // step 11 compares against.
                                            Value = "Si"
                                        },
                                        new Classes.Booti.ChatReturn.Entry._List._Options
                                        {
                                            Value = "No"
                                        }
                                    },
                                }
                            },
                            Parameters = new ChatReturn.Options()
                            {
                                Status = 11
                            }
                        });
                    }

                    else
                    {
                        //Se consulta la variable de cotizacion existente
                        var VariableCotizacion = await db.T_Variables.Where(u =>
                            u.Nombre == "Cotizacion" &&
                            u.Chat == Body.Body.Chatusername &&
                            u.Flow == "Cotizaciones_Crear" &&
                            u.User == Body.Body.Username
                        ).FirstOrDefaultAsync();

                        //Se consultan los productos que hay en la cotizacion
                        var Productos = await db.T_Cotizaciones_Articulos.Where(u =>
                            u.Cotizacion_Id == VariableCotizacion.Numero
                        ).AnyAsync();

                        //Se regresan las opciones de que se quiere realizar en la cotizacion
                        List<Classes.Booti.ChatReturn.Entry._List._Options> Opciones =
                    [
                        new Classes.Booti.ChatReturn.Entry._List._Options
                        {
                        // Declining to cancel leads back to the menu, built with the same
                        // item-existence rule as steps 1 and 2.
                        Value = "Agregar producto"
                    }
                    ];
                        // Productos is an AnyAsync result for the quote in the Cotizacion
                        // variable. Without items, only add and cancel are shown.
                        if (Productos)
                        {
                            Opciones.Add(new Classes.Booti.ChatReturn.Entry._List._Options
                            {
                                Value = "Eliminar producto"
                            });
                            Opciones.Add(new Classes.Booti.ChatReturn.Entry._List._Options
                            {
                                Value = "Generar cotizacion"
                            });
                        }
                        // Cancel stays available, so the user can ask again after declining.
                        Opciones.Add(new Classes.Booti.ChatReturn.Entry._List._Options
                        {
                            Value = "Cancelar cotizacion"
                        });

                        // Status 2 returns control to the menu dispatcher with nothing changed.
                        return Ok(new ChatReturn
                        {
                            Answers =
                            [
                                new ChatReturn.Message
                                {
                                    // This is the standard menu prompt, with no mention of the
                                    // declined cancel.
                                    Text = new ChatReturn.Message._Text
                                    {
                                        Text = "Por favor, seleccione una opcion del listado de abajo"
                                    }
                                }
                            ],
                            Question = new ChatReturn.Entry()
                            {
                                List = new()
                                {
                                    Options = Opciones
                                }
                            },
                            Parameters = new ChatReturn.Options()
                            {
                                Status = 2
                            }
                        });
                    }
                }
                else if (Body.Status == 8)
                {
                    //Se consulta la variable que almacena el producto de la cotizacion a eliminar
                    var VariableProductoCarrito = await db.T_Variables.Where(u =>
                        u.Nombre == "Producto_Carrito" &&
                        u.Chat == Body.Body.Chatusername &&
                        u.Flow == "Cotizaciones_Crear" &&
                        u.User == Body.Body.Username
                    ).FirstOrDefaultAsync();

                    //Se guarda el producto seleccionado para eliminar
                    if (VariableProductoCarrito == null)
                    {
                        // Producto_Carrito stores the chosen item id from step 2's removal list,
                        // which is a T_Cotizaciones_Articulos Id and not a product id. Like the
                        // other variables, one row per chat and user is created once and then
                        // overwritten.
                        VariableProductoCarrito = new Models.T_Variables
                        {
                            Chat = Body.Body.Chatusername,
                            Nombre = "Producto_Carrito",
                            Flow = "Cotizaciones_Crear",
                            User = Body.Body.Username,

                            Numero = Convert.ToInt32(Body.Body.Value)
                        };
                        // The row is saved before the confirmation prompt, because step 9 runs in
                        // a later request and reads the id back from the database.
                        db.T_Variables.Add(VariableProductoCarrito);
                    }
                    else
                        VariableProductoCarrito.Numero = Convert.ToInt32(Body.Body.Value);

                    //Se guardan los cambios
                    await db.SaveChangesAsync();

                    //Se pide la confirmacion para eliminar el producto
                    return Ok(new ChatReturn
                    {
                        Answers =
                        [
                            new ChatReturn.Message
                            {
                                // Removal needs a confirmation. Step 9 deletes the item only when
                                // the answer is exactly "Si".
                                Text = new ChatReturn.Message._Text
                                {
                                    Text = "¿Esta seguro de eliminar el producto del carrito?"
                                }
                            }
                        ],
                        Question = new ChatReturn.Entry()
                        {
                            List = new()
                            {
                                Options = new()
                                {
                                    new Classes.Booti.ChatReturn.Entry._List._Options
                                    {
                                        // Answering "No", or anything other than "Si", leaves the
                                        // item in place and shows the menu again.
                                        Value = "Si"
                                    },
                                    new Classes.Booti.ChatReturn.Entry._List._Options
                                    {
                                        Value = "No"
                                    }
                                },
                            }
                        },
                        Parameters = new ChatReturn.Options()
                        {
                            Status = 9
                        }
                    });
                }
                else if (Body.Status == 9)
                {
                    //Se valida si se elimina o no el producto
                    if (Body.Body.Value == "Si")
                    {
                        //Se consulta la variable del producto
                        var VariableProductoCarrito = await db.T_Variables.Where(u =>
                            u.Nombre == "Producto_Carrito" &&
                            u.Chat == Body.Body.Chatusername &&
                            u.Flow == "Cotizaciones_Crear" &&
                            u.User == Body.Body.Username
                        ).FirstOrDefaultAsync();

                        //Se consulta la variable de cotizacion
                        var VariableCotizacion = await db.T_Variables.Where(u =>
                            u.Nombre == "Cotizacion" &&
                            u.Chat == Body.Body.Chatusername &&
                            u.Flow == "Cotizaciones_Crear" &&
                            u.User == Body.Body.Username
                        ).FirstOrDefaultAsync();

                        //Se obtiene el producto cotizacion
                        var Articulo = await db.T_Cotizaciones_Articulos.Where(u =>
                            u.Id == VariableProductoCarrito.Numero &&
                            u.Cotizacion_Id == VariableCotizacion.Numero
                        ).FirstOrDefaultAsync();

                        //Se elimina el producto cotizacion
                        db.T_Cotizaciones_Articulos.Remove(Articulo);

                        //Se guardan los cambios
                        await db.SaveChangesAsync();

                        //Se consulta la cotizacion para actualizar los totales
                        var Cotizacion = await db.T_Cotizaciones.Where(u =>
                            u.Id == VariableCotizacion.Numero
                        ).FirstOrDefaultAsync();

                        //Se consultan los productos y se calculan los totales
                        var Productos = await db.T_Cotizaciones_Articulos.Where(u =>
                            u.Cotizacion_Id == Cotizacion.Id
                        ).ToListAsync();
                        // Totals are rebuilt from the items left after the deletion. If the last
                        // item was removed, the list is empty and each Sum is 0, so Subtotal,
                        // Total and Iva all become 0.
                        var Subtotal = Productos.Select(u => u.Subtotal).Sum();
                        var Total = Productos.Select(u => u.Total).Sum();
                        // Subtotal and Total are copied from the local sums rather than recomputed
                        // on the entity. This keeps Iva on the next lines consistent with both.
                        Cotizacion.Subtotal = Subtotal;
                        Cotizacion.Total = Total;
                        // Iva is derived from the two sums. For example, remaining items with
                        // Total 348 and Subtotal 300 leave Iva at 48.
                        Cotizacion.Iva = Total - Subtotal;
                        // This second save writes the recomputed totals. The item deletion was
                        // already committed by the earlier SaveChangesAsync.
                        await db.SaveChangesAsync();

                        //Se regresan las opciones de que se quiere realizar en la cotizacion
                        List<Classes.Booti.ChatReturn.Entry._List._Options> Opciones =
                    [
                        new Classes.Booti.ChatReturn.Entry._List._Options
                        {
                        // The list for the menu is already loaded here, so the existence check
                        // below uses its Count instead of another AnyAsync query.
                        Value = "Agregar producto"
                    }
                    ];
                        // After removing the last item, Count is 0 and the menu drops back to just
                        // add and cancel.
                        if (Productos.Count > 0)
                        {
                            // Removing more items is offered only while at least one is left.
                            Opciones.Add(new Classes.Booti.ChatReturn.Entry._List._Options
                            {
                                Value = "Eliminar producto"
                            });
                            // Generation is likewise limited to a quote that still has items.
                            Opciones.Add(new Classes.Booti.ChatReturn.Entry._List._Options
                            {
                                Value = "Generar cotizacion"
                            });
                        }
                        // Cancel is always appended last.
                        Opciones.Add(new Classes.Booti.ChatReturn.Entry._List._Options
                        {
                            Value = "Cancelar cotizacion"
                        });

                        // The reply returns to the menu with Status 2, without the summary cards
                        // or hint that step 5 sends.
                        return Ok(new ChatReturn
                        {
                            Answers =
                            [
                                new ChatReturn.Message
                                {
                                    // The success text is combined with the menu prompt, as after
                                    // adding a product.
                                    Text = new ChatReturn.Message._Text
                                    {
                                        Text = "✅El producto se elimino correctamente✅, Por favor, seleccione una opcion del listado de abajo"
                                    }
                                }
                            ],
                            Question = new ChatReturn.Entry()
                            {
                                List = new()
                                {
                                    Options = Opciones
                                }
                            },
                            Parameters = new ChatReturn.Options()
                            {
                                Status = 2
                            }
                        });
                    }
                    else
                    {
                        //Se consulta la variable de cotizacion existente
                        var VariableCotizacion = await db.T_Variables.Where(u =>
                            u.Nombre == "Cotizacion" &&
                            u.Chat == Body.Body.Chatusername &&
                            u.Flow == "Cotizaciones_Crear" &&
                            u.User == Body.Body.Username
                        ).FirstOrDefaultAsync();

                        //Se consultan los productos que hay en la cotizacion
                        var Productos = await db.T_Cotizaciones_Articulos.Where(u =>
                            u.Cotizacion_Id == VariableCotizacion.Numero
                        ).AnyAsync();

                        //Se regresan las opciones de que se quiere realizar en la cotizacion
                        List<Classes.Booti.ChatReturn.Entry._List._Options> Opciones =
                    [
                        new Classes.Booti.ChatReturn.Entry._List._Options
                        {
                        // The menu is built with the same item-existence rule as the other
                        // non-success menus.
                        Value = "Agregar producto"
                    }
                    ];
                        // Productos is an AnyAsync result, which is true here whenever the
                        // declined item is still in the quote.
                        if (Productos)
                        {
                            // "Eliminar producto" reappears so the user can pick a different item.
                            Opciones.Add(new Classes.Booti.ChatReturn.Entry._List._Options
                            {
                                Value = "Eliminar producto"
                            });
                            // "Generar cotizacion" follows the same condition.
                            Opciones.Add(new Classes.Booti.ChatReturn.Entry._List._Options
                            {
                                Value = "Generar cotizacion"
                            });
                        }
                        // The cancel option closes the list as usual.
                        Opciones.Add(new Classes.Booti.ChatReturn.Entry._List._Options
                        {
                            Value = "Cancelar cotizacion"
                        });

                        // Status 2 returns to the menu dispatcher.
                        return Ok(new ChatReturn
                        {
                            Answers =
                            [
                                new ChatReturn.Message
                                {
                                    // This reply uses its own wording to confirm that nothing was
                                    // removed before repeating the menu prompt.
                                    Text = new ChatReturn.Message._Text
                                    {
                                        Text = "De acuerdo, no se eliminara, Por favor, seleccione una opcion del listado de abajo"
                                    }
                                }
                            ],
                            Question = new ChatReturn.Entry()
                            {
                                List = new()
                                {
                                    Options = Opciones
                                }
                            },
                            Parameters = new ChatReturn.Options()
                            {
                                Status = 2
                            }
                        });
                    }
                }
                else if (Body.Status == 10)
                {
                    //Se ejecuta la consulta
                    List<Classes.Booti.ChatReturn.Entry._List._Options> Opciones = [];
                    // Products are filtered by the category id from step 3's list and sorted by
                    // name. An empty category yields an empty option list, still with Status 6.
                    var Productos = await db.T_Productos.Where(u =>
                        u.Categoria_Id == Convert.ToInt32(Body.Body.Value)
                    ).OrderBy(u => u.Nombre).ToListAsync();
                    // Each option's Value is the product id as text, which step 6 converts back
                    // with Convert.ToInt32.
                    foreach (var item in Productos)
                        Opciones.Add(new Classes.Booti.ChatReturn.Entry._List._Options
                        {
                            Value = item.Id.ToString(),
                            Text = item.Nombre
                        });

                    //Se regresan las opciones
                    return Ok(new ChatReturn
                    {
                        Answers =
                        [
                            new ChatReturn.Message
                            {
                                // Status 6 makes the chosen product id go to step 6, which stores
                                // it and then asks for the quantity.
                                Text = new ChatReturn.Message._Text
                                {
                                    Text = "Por favor, seleccione un producto del listado"
                                }
                            }
                        ],
                        Question = new ChatReturn.Entry()
                        {
                            List = new()
                            {
                                Options = Opciones
                            }
                        },
                        Parameters = new ChatReturn.Options()
                        {
                            Status = 6
                        }
                    });
                }
                else if (Body.Status == 11)
                {
                    // Only the exact string "Si" restarts. Step 11 is reached after generating a
                    // PDF or after cancelling a quote.
                    if (Body.Body.Value == "Si")
                    {
                        //Se ejecuta la consulta
                        List<Classes.Booti.ChatReturn.Entry._List._Options> Opciones = [];
                        // Restarting repeats step 0's client listing, so the next answer goes
                        // through step 1 again. That step resets the Cotizacion variable and opens
                        // or reuses a quote for the chosen client.
                        var Clientes = await db.T_Clientes.OrderBy(u => u.Nombre).ToListAsync();
                        foreach (var item in Clientes)
                            Opciones.Add(new Classes.Booti.ChatReturn.Entry._List._Options
                            {
                                Value = item.Id.ToString(),
                                Text = item.Nombre,
                            });

                        //Se regresan las opciones
                        return Ok(new ChatReturn
                        {
                            Answers =
                            [
                                new ChatReturn.Message
                                {
                                    // This prompt and Status 1 match step 0, so both ways into the
                                    // client choice behave the same.
                                    Text = new ChatReturn.Message._Text
                                    {
                                        Text = "¿Cual es el cliente que busca cotizar?"
                                    }
                                }
                            ],
                            Question = new ChatReturn.Entry()
                            {
                                List = new()
                                {
                                    Options = Opciones
                                }
                            },
                            Parameters = new ChatReturn.Options()
                            {
                                Status = 1
                            }
                        });
                    }
                    else
                        return Ok(new ChatReturn
                        {
                            Answers =
                            [
                                new ChatReturn.Message
                                {
                                    // Any answer other than "Si" ends the conversation with Status
                                    // -1. The variables stay in T_Variables and are overwritten
                                    // the next time the flow runs for this chat and user.
                                    Text = new ChatReturn.Message._Text
                                    {
                                        Text = "Flujo finalizado"
                                    }
                                }
                            ],
                            Parameters = new ChatReturn.Options()
                            {
                                Status = -1
                            }
                        });

                }
                else
                {
                    // A Status outside 0–11, including -1 if it is sent back, ends the flow. This
                    // end message differs from step 11's only by its leading emoji.
                    return Ok(new ChatReturn
                    {
                        Answers =
                        [
                            new ChatReturn.Message
                            {
                                Text = new ChatReturn.Message._Text
                                {
                                    Text = "🙌Flujo finalizado"
                                }
                            }
                        ],
                        Parameters = new ChatReturn.Options()
                        {
                            Status = -1
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as a missing variable row, a failed Convert call or a failed
                // save, is turned into an HTTP 200 reply. It carries the exception message and
                // Status -1, and changes saved before the failure are not rolled back.
                return Ok(new ChatReturn
                {
                    Answers =
                    [
                        new ChatReturn.Message
                        {
                            // The exception text is shown to the chat user as part of the message.
                            Text = new ChatReturn.Message._Text
                            {
                                Text = $"⚠️Ocurrio un error en el flujo⚠️: {ex.Message}"
                            }
                        }
                    ],
                    Parameters = new ChatReturn.Options()
                    {
                        Status = -1
                    }
                });
            }
        }
        #endregion
    }
}
