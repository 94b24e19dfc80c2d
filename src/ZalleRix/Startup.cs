/*
 * Configures the web app that MainForm hosts: a CORS policy open to any origin, header and method,
 * and MVC at 2.1 compatibility with a Newtonsoft converter that lets actions return
 * System.Text.Json nodes.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System.Text.Json.Nodes;

namespace ZalleRix
{
    public class Startup
    {
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddCors(options => options.AddPolicy("MyCorsPolicy",
                policy => policy.AllowAnyOrigin().AllowAnyHeader().AllowAnyMethod()));
            services.AddMvc()
                .SetCompatibilityVersion(CompatibilityVersion.Version_2_1)
                .AddJsonOptions(options => options.SerializerSettings.Converters.Add(new JsonNodeConverter()));
        }

        public void Configure(IApplicationBuilder app)
        {
            // CORS is registered before MVC so controller responses, and the preflight requests
            // that reach them, get the CORS headers.
            app.UseCors("MyCorsPolicy");
            app.UseMvc();
        }
    }

    /// <summary>
    /// JsonResult writes with Newtonsoft, which cannot write a System.Text.Json node by itself.
    /// </summary>
    public class JsonNodeConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(JsonNode).IsAssignableFrom(objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The node's own JSON text is written unchanged, e.g. a node {"a":1} is emitted as
            // {"a":1} rather than serialized as an object graph with its properties.
            writer.WriteRawValue(((JsonNode)value).ToJsonString());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // The converter only writes; a request body bound to a JsonNode parameter reaches this
            // method and throws.
            throw new NotSupportedException();
        }
    }
}
