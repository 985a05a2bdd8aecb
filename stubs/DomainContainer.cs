// Stand-in for the ValneLix platform's database model: the service instances are kept in the JSON file named by VALNELIX_DATA.
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Snow.ValneLix.Domain
{
    public class DomainContainer : IDisposable
    {
        string path = Environment.GetEnvironmentVariable("VALNELIX_DATA");
        List<ServiceInstance> instances;

        public DomainContainer()
        {
            instances = JsonSerializer.Deserialize<List<ServiceInstance>>(File.ReadAllText(path));
            foreach (var instance in instances)
                foreach (var request in instance.ServiceInstance_Requests)
                {
                    request.ServiceInstance = instance;
                    foreach (var activity in request.RequestActivities) activity.ServiceInstance_Request = request;
                }
        }

        public IEnumerable<RequestActivity> RequestActivities => instances.SelectMany(i => i.ServiceInstance_Requests).SelectMany(r => r.RequestActivities);

        public void SaveChanges() => File.WriteAllText(path, JsonSerializer.Serialize(instances));

        public void Dispose() { }
    }

    public class ServiceInstance
    {
        public List<ServiceInstance_Request> ServiceInstance_Requests { get; set; }
        public List<InstanceAttribute> InstanceAttributes { get; set; }
    }

    public class ServiceInstance_Request
    {
        [JsonIgnore] public ServiceInstance ServiceInstance { get; set; }
        public List<RequestActivity> RequestActivities { get; set; }
    }

    public class RequestActivity
    {
        public int Id { get; set; }
        public DateTime? WaitUntil { get; set; }
        [JsonIgnore] public ServiceInstance_Request ServiceInstance_Request { get; set; }
        public List<RequestParameter> RequestParameters { get; set; }
    }

    public class RequestParameter
    {
        public string VariableName { get; set; }
        public string Value { get; set; }
    }

    public class InstanceAttribute
    {
        public string ParameterName { get; set; }
        public string Value { get; set; }
    }
}
