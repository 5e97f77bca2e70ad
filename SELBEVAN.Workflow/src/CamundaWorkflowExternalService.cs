/*
 * Adapts the Camunda REST client to the project's workflow interfaces: starting, querying,
 * messaging and deleting process instances, reading definitions, fetching, locking and completing
 * external tasks, deploying resources and listing user tasks. Every engine call goes through the
 * one CamundaClient. The worker id, the default fetch count and the lock durations come from
 * CamundaSettings, read in the constructor. Starting a process first resolves a definition through
 * BuildProcessDefinitionQuery. External tasks are locked by GetExternalTasks, with per-topic lock
 * times from GetTopicLockTime, and CompleteExternalTask finishes them under the same worker id.
 * Failures are logged; some methods then return null, false or an empty list, while others
 * rethrow.
 */
using Camunda.Api.Client;
using Camunda.Api.Client.ExternalTask;
using Camunda.Api.Client.Message;
using Camunda.Api.Client.ProcessDefinition;
using Camunda.Api.Client.ProcessInstance;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using SELBEVAN.Workflow.Extensions;
using SELBEVAN.Workflow.Interfaces;
using SELBEVAN.Workflow.Models;
using Deployment = Camunda.Api.Client.Deployment.Deployment;
using ProcessDefinitionRequest = SELBEVAN.Workflow.Models.ProcessDefinitionRequest;

namespace SELBEVAN.Workflow;

/// <summary>
/// Сервис для взаимодействия с внешней системой workflow - Camunda
/// </summary>
public class CamundaWorkflowExternalService : IWorkflowProcessService, IWorkflowDefinitionService, IWorkflowExternalTaskService,
    IWorkflowDeploymentService, IWorkflowUserTaskService
{
    private readonly CamundaClient _client;
    private readonly ILogger<CamundaWorkflowExternalService> _logger;
    /// <summary>
    /// Holds the worker id, the default fetch count and the lock durations that the external-task
    /// methods read.
    /// </summary>
    private readonly CamundaSettings _settings;
    
    /// <summary>
    /// Конструктор класса
    /// </summary>
    /// <param name="client">HTTP клиент SDK к Camunda API</param>
    /// <param name="logger">Логгер</param>
    /// <param name="settings">Внутренние настройки интеграции с Camunda</param>
    public CamundaWorkflowExternalService(CamundaClient client, ILogger<CamundaWorkflowExternalService> logger,
        IOptions<CamundaSettings> settings)
    {
        _client = client;
        _logger = logger;
        _settings = settings.Value;
    }

    /// <summary>
    /// Запуск нового рабочего процесса
    /// </summary>
    /// <param name="processDefinition">Модель запроса для запуска рабочего процесса</param>
    /// <param name="businessKey">Бизнес-ключ инициализируемого рабочего процесса</param>
    /// <param name="tenant">Тенант процесса</param>
    /// <param name="variables">Коллекция переменных, передаваемых внутрь инициализируемого процесса</param>
    public async Task<string> StartProcessInstance(ProcessDefinitionRequest processDefinition,
        string businessKey,
        string tenant,
        IDictionary<string, object> variables)
    {
        try
        {
            // A blank tenant is rejected before any request is sent; the throw lands in the catch
            // below, so the caller gets null rather than an exception.
            if (string.IsNullOrWhiteSpace(tenant))
            {
                throw new InvalidOperationException("Tenant is empty");
            }
            
            // SingleOrDefault yields null when nothing matches, which is handled just below. It
            // throws when more than one definition matches, which also ends in a null result. An
            // unusable version in the request throws inside BuildProcessDefinitionQuery before any
            // request is sent.
            var definition = (await _client.ProcessDefinitions.Query(BuildProcessDefinitionQuery(
                processDefinition, tenant)).List()).SingleOrDefault();
            if (definition == null)
            {
                throw new InvalidOperationException(
                    $"Process definition \"{processDefinition.Key}\" ({tenant}) with version \"{processDefinition.Version}\"/\"{processDefinition.VersionTag}\" not found");
            }

            var startProcessInstance = new StartProcessInstance
                {
                    BusinessKey = businessKey
                };

            // Aggregate threads the request through SetVariable once per key, so every entry of
            // variables is attached before the start call. A null dictionary throws here and the
            // method returns null.
            startProcessInstance = variables.Keys.Aggregate(startProcessInstance, (current, variableKey) =>
                                     current.SetVariable(variableKey, variables[variableKey]));

            // The instance is started by the resolved definition id, not by key, so the version
            // chosen above is the one that runs.
            var data =  await _client.ProcessDefinitions[definition.Id].StartProcessInstance(startProcessInstance);

            // A missing or blank id is treated as a failure, so callers receive either a usable
            // instance id or null.
            if (data == null || string.IsNullOrWhiteSpace(data.Id))
            {
                throw new InvalidOperationException(
                    "Start process result was empty. Something went wrong. See workflow engine logs");
            }

            return data.Id;
        }
        catch (Exception e)
        {
            // Every failure, including the validation throws above, is logged and turned into a
            // null id; nothing propagates to the caller.
            _logger.LogError(e, "Failed to start process instance");
            return null;
        }
    }

    /// <summary>
    /// Удаление рабочего процесса по определеннному поисковому запросу
    /// </summary>
    /// <param name="definitionKey">Ключ процесса</param>
    /// <param name="businessKey">Бизнес-ключ процесса</param>
    /// <param name="tenant">Тенант процесса</param>
    public async Task<bool> DeleteProcessInstance(string definitionKey,
        string businessKey,
        string tenant)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(tenant))
            {
                throw new InvalidOperationException("Tenant is empty.");
            }
            
            var query = new ProcessInstanceQuery();
            query.PrepareQuery(definitionKey, businessKey, tenant);
            
            var instances = await _client.ProcessInstances.Query(query).List();

            // Each matching instance is deleted one request at a time. If nothing matches, the
            // loop does nothing and the method still returns true. A failure midway keeps the
            // earlier deletions and returns false.
            foreach (var instance in instances)
            {
                await _client.ProcessInstances[instance.Id].Delete(false, false, false);
            }

            return true;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Failed to delete process instance");
            return false;
        }
    }

    /// <summary>
    /// Получение рабочего процесса по определенному поисковому запросу
    /// </summary>
    /// <param name="instanceData">Модель, которая описывает поисковый запрос</param>
    /// <param name="tenant">Тенант процесса</param>
    public async Task<ProcessInstanceData> GetProcessInstance(ProcessInstanceData instanceData, string tenant)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(tenant))
            {
                throw new InvalidOperationException("Tenant is empty.");
            }
            
            var query = new ProcessInstanceQuery();
            query.PrepareQuery(instanceData.DefinitionKey, instanceData.BusinessKey, tenant);

            var instances = await _client.ProcessInstances.Query(query).List();

            // No match yields null without touching instanceData.
            if (instances == null || !instances.Any())
            {
                return null;
            }

            // Single throws when the query returns more than one instance; the catch then logs it
            // and returns null.
            var instance = instances.Single();

            // The caller's object is filled in and returned, so the result is the same instance
            // that was passed in.
            instanceData.Id = instance.Id;
            instanceData.DefinitionId = instance.DefinitionId;
            
            var variables = await _client.ProcessInstances[instance.Id].Variables.GetAll(true);
            // Each variable keeps only its raw Value. Duplicate keys cannot occur because the
            // source is already keyed by name.
            instanceData.Variables = variables.ToDictionary(pairs => pairs.Key, pairs => pairs.Value.Value);

            return instanceData;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Failed to load process instance information");
            return null;
        }
    }
    
    /// <summary>
    /// Проверяет, существует ли процесс
    /// </summary>
    /// <param name="processId">Id процесса</param>
    /// <param name="tenant">Тенант процесса</param>
    /// <returns>Существует ли процесс</returns>
    public async Task<bool> CheckProcessExistence(string processId, string tenant)
    {
        // There is no try block here, so query errors propagate to the caller, including
        // DeleteProcessInstanceById, which logs and rethrows them.
        var query = new ProcessInstanceQuery();
        query.TenantIds.Add(tenant);
        
        // All instances of the tenant are listed, and the id is matched in memory with an exact,
        // case-sensitive string comparison.
        var currentProcesses = await _client.ProcessInstances.Query(query).List();

        if (currentProcesses == null || currentProcesses.Count == 0)
        {
            return false;
        }

        return currentProcesses.Any(p => p.Id == processId);
    }

    /// <summary>
    /// Отправка сообщения рабочему процессу
    /// </summary>
    /// <param name="messageName">Имя сообщения, которое ожидается процессом</param>
    /// <param name="businessKey">Бизнес-ключ процесса</param>
    /// <param name="tenant">Тенант процесса</param>
    /// <param name="correlatedVariables">Переменные, которые нужно найти (и заменить) в выполняемом процессе</param>
    /// <param name="changedVariables">Переменные, которые нужно записатьь в выполняемый процессов</param>
    /// <returns>Завершился ли процесс отправки сообщений без ошибок</returns>
    public async Task<bool> SendMessageToProcess(string messageName,
        string businessKey,
        string tenant,
        IDictionary<string, object> correlatedVariables,
        IDictionary<string, object> changedVariables)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(tenant))
            {
                throw new InvalidOperationException("Tenant is empty.");
            }
            
            // Both dictionaries are converted with VariableValue.FromObject. A null
            // correlatedVariables or changedVariables throws here.
            var message = new CorrelationMessage
            {
                TenantId = tenant,
                MessageName = messageName,
                BusinessKey = businessKey,
                CorrelationKeys = correlatedVariables.ToDictionary(pairs => pairs.Key, pairs => VariableValue.FromObject(pairs.Value)),
                ProcessVariables = changedVariables.ToDictionary(pairs => pairs.Key, pairs => VariableValue.FromObject(pairs.Value))
            };

            // Returns true only after delivery finishes without an exception. A failure never
            // yields false, because the catch rethrows.
            await _client.Messages.DeliverMessage(message);
            
            return true;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Failed to send message to process instance");
            throw;
        }
    }
    
    /// <summary>
    /// Удаляет процесс
    /// </summary>
    /// <param name="processId">Id процесса</param>
    /// <param name="tenant">Тенант процесса</param>
    public async Task DeleteProcessInstanceById(string processId, string tenant)
    {
        try
        {
            // An id that does not exist in the tenant is ignored silently, so deleting twice does
            // not throw. The check and the delete are separate requests.
            if (!await CheckProcessExistence(processId, tenant))
            {
                return;
            }

            // Uses the same three false flags as DeleteProcessInstance.
            await _client.ProcessInstances[processId].Delete(false, false, false);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Failed to stop process instance");
            throw;
        }
    }

    /// <summary>
    /// Lists the ids of instances in the tenant that have the given business key, with each
    /// dictionary pair added as one equality condition. Example: {"status": "new"} adds a condition
    /// on the variable named status. An empty dictionary leaves only the tenant and business key
    /// filters. Errors are logged and rethrown.
    /// </summary>
    public async Task<List<string>> GetProcessInstancesIdsByVariables(string businessKey, string tenant,
        Dictionary<string, object> variables)
    {
        try
        {

            var processQuery = new ProcessInstanceQuery();
            processQuery.TenantIds.Add(tenant);
            processQuery.BusinessKey = businessKey;
            foreach (var variable in variables)
            {
                processQuery.Variables.Add(new VariableQueryParameter()
                {
                    Name = variable.Key,
                    Value = variable.Value,
                    Operator = ConditionOperator.Equals
                });
            }

            var result = await _client.ProcessInstances.Query(processQuery).List();

            // A query with no matches gives an empty list.
            return result.Select(x => x.Id).ToList();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Failed to get process ids by variables.");
            throw;
        }
        
    }

    /// <summary>
    /// Turns the request into a definition query, trying the version branches in a fixed order.
    /// Examples: Version "Latest" sets LatestVersion even when a tag is given. Version "3" with no
    /// tag sets Version 3. Tag "v2" with Version "3" filters by the tag only. Version null or "abc"
    /// with no tag throws the not-found message, and no request is made.
    /// </summary>
    private ProcessDefinitionQuery BuildProcessDefinitionQuery(ProcessDefinitionRequest def, string tenant)
    {
        var result = new ProcessDefinitionQuery();

        // StartProcessInstance already rejects a blank tenant, so on that path this filter is
        // always added.
        if (!string.IsNullOrWhiteSpace(tenant))
        {
            result.TenantIds.Add(tenant);
        }
        
        // A blank key leaves the key unfiltered.
        if (!string.IsNullOrWhiteSpace(def.Key))
        {
            result.Key = def.Key;
        }

        // The null-conditional comparison lets a null Version fall through to the next branches
        // instead of throwing.
        if (def.Version?.Equals("latest", StringComparison.OrdinalIgnoreCase) == true)
        {
            result.LatestVersion = true;
        }
        else if (!string.IsNullOrWhiteSpace(def.VersionTag))
        {
            result.VersionTag = def.VersionTag;
        }
        else if (int.TryParse(def.Version, out int version))
        {
            result.Version = version;
        }
        else
        {
            throw new InvalidOperationException(
                $"Process definition \"{def.Key}\" ({tenant}) with version \"{def.Version}\"/\"{def.VersionTag}\" not found");
        }

        return result;
    }

    /// <summary>
    /// Получение информации по процессу
    /// </summary>
    /// <param name="definitionId">Идентификатор процесса</param>
    public async Task<ProcessDefinitionData> GetProcessDefinition(string definitionId)
    {
        try
        {
            // Loads the definition by id and copies its fields; Name becomes Title, and the id
            // passed in is returned as Id. Any failure, such as an unknown id, gives null.
            var definition = await _client.ProcessDefinitions[definitionId].Get();

            return new ProcessDefinitionData
            {
                Id = definitionId,
                VersionTag = definition.VersionTag,
                Key = definition.Key,
                Version = definition.Version,
                Title = definition.Name
            };
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Failed to get definition");
            return null;
        }
    }

    /// <summary>
    /// Завершение таска
    /// </summary>
    /// <param name="id">Идентификатор таска</param>
    /// <param name="variables">Переменные</param>
    public async Task<bool> CompleteExternalTask(string id, IDictionary<string, object> variables)
    {
        try
        {
            // The worker id is the same setting that GetExternalTasks fetches and locks under, so
            // the completion is made by the worker holding the lock. A null variables argument
            // becomes an empty dictionary rather than an error.
            var externalTaskComplete = new CompleteExternalTask()
            {
                WorkerId = _settings.WorkerId, 
                Variables = variables == null 
                    ? new Dictionary<string, VariableValue>()
                    : variables.ToDictionary(pairs => pairs.Key, pairs=> VariableValue.FromObject(pairs.Value))
            };

            await _client.ExternalTasks[id].Complete(externalTaskComplete);

            return true;
        }
        catch (Exception e)
        {
            // Failures are reported only as false; the exception is kept in the log.
            _logger.LogError(e, "Failed to complete external task");
            return false;
        }
    }

    /// <summary>
    /// Завершение пользовательского таска
    /// </summary>
    /// <param name="id">Идентификатор таска</param>
    /// <param name="variables">Переменные</param>
    public async Task<bool> CompleteUserTask(string id, IDictionary<string, object> variables)
    {
        try
        {
            // Uses the same variable conversion as CompleteExternalTask, but sets no worker id.
            var userTaskComplete = new Camunda.Api.Client.UserTask.CompleteTask()
            {
                Variables = variables == null
                    ? new Dictionary<string, VariableValue>()
                    : variables.ToDictionary(pairs => pairs.Key, pairs => VariableValue.FromObject(pairs.Value))
            };

            await _client.UserTasks[id].Complete(userTaskComplete);

            return true;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Failed to complete user task");
            return false;
        }
    }

    /// <summary>
    /// Получение тасков по типам
    /// </summary>
    /// <param name="tenants">Перечень тенантов</param>
    /// <param name="topics">Перечень топиков</param>
    /// <param name="fetchCount">Количество запрашиваемых тасков на один запрос</param>
    public async Task<List<LockedExternalTask>> GetExternalTasks(IEnumerable<string> tenants, IEnumerable<string> topics,
        int fetchCount = 0)
    {
        try
        {
            // An empty tenant list is rejected and ends in a null result through the catch. A null
            // list also throws here, with the same outcome.
            if (!tenants.Any())
            {
                throw new InvalidOperationException("Empty tenant list");
            }
            
            // A fetchCount of 0 means DefaultFetchCount is used (20 unless configured), so
            // GetExternalTasks(t, p) asks for up to 20 tasks. Any other value, including a
            // negative one, is passed through as is. Each topic gets its own lock time from
            // GetTopicLockTime and the full tenant list.
            var fetchExternalTasks = new FetchExternalTasks
                {
                    WorkerId = _settings.WorkerId, MaxTasks = fetchCount == 0 ? _settings.DefaultFetchCount : fetchCount, 
                    Topics = topics.Select(t => new FetchExternalTaskTopic(t, GetTopicLockTime(t))
                        {
                            TenantIds = tenants.ToList()
                        }).ToList()
                };

            // The fetched tasks come back locked under WorkerId. On failure the method returns
            // null, not an empty list.
            return await _client.ExternalTasks.FetchAndLock(fetchExternalTasks);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Failed to load external tasks");
            return null;
        }
    }

    /// <summary>
    /// Создание деплоймента
    /// </summary>
    /// <param name="deployment">Информация по деплойменту</param>
    public async Task<bool> CreateDeployment(Models.Deployment deployment)
    {
        try
        {
            // The array size and the loop index follow Files, so resource i always holds file i's
            // bytes under its FileName.
            var resourceDataContent = new Camunda.Api.Client.Deployment.ResourceDataContent[deployment.Files.Count];

            for (int i = 0; i < deployment.Files.Count; i++)
            {
                var stream = new MemoryStream(deployment.Files[i].FileBytes);
                resourceDataContent[i] =
                    new Camunda.Api.Client.Deployment.ResourceDataContent(stream, deployment.Files[i].FileName);
            }
            
            // The process name and tenant come from the model; the remaining arguments are fixed
            // as false, false and null.
            var data = await _client.Deployments.Create(deployment.ProcessName, false, false,
                null, deployment.TenantId, resourceDataContent);

            if (data == null || string.IsNullOrWhiteSpace(data.Id))
            {
                // An empty result counts as a failure, so true means the engine returned a
                // deployment with an id.
                throw new InvalidOperationException(
                    "Deploy command was processed without errors, but result was empty.");
            }

            return true;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Failed to deploy scheme");
            return false;
        }
    }

    /// <summary>
    /// Converts the topic's lock duration to whole milliseconds, using DefaultLockDuration when the
    /// topic has no entry. Example: with default settings and no entry for the topic, one minute
    /// gives 60000; an entry of 90 seconds gives 90000. The cast truncates fractions of a
    /// millisecond.
    /// </summary>
    private long GetTopicLockTime(string topic)
    {
        if (!_settings.TopicLockDuration.TryGetValue(topic, out var value))
        {
            return (long)_settings.DefaultLockDuration.TotalMilliseconds;
        }

        return (long)value.TotalMilliseconds;
    }

    /// <summary>
    /// Получить переменные пользовательского таска
    /// </summary>
    /// <param name="taskId">айди таска</param>
    public async Task<Dictionary<string, object>> GetTaskVariables(string taskId)
    {
        try
        {
            // Returns each variable's raw Value keyed by name. Unlike GetProcessInstance, this
            // passes false to GetAll. Errors are logged and rethrown.
            var variables = await _client.UserTasks[taskId].Variables.GetAll(false);
            
            return variables.ToDictionary(pairs => pairs.Key, pairs => pairs.Value.Value);
        }
        catch (Exception e)
        {
            _logger.LogError(e, @"Unable to retrieve variables for task: {TaskId}", taskId);
            throw;
        }
    }

    /// <summary>
    /// Метод получения активных (подвешенные не считаются активными) пользовательских задач для заданного пользователя 
    /// </summary>
    /// <param name="candidateUser">Логин пользователя</param>
    /// <param name="candidateGroups">Left Join Группы на которые назначен пользователь, в Camunda они же Кандидаты .candidateUser </param>
    /// <param name="tenantId">Домен подразделения</param>
    public async Task<List<UserTask>> GetUserTasks(string candidateUser, IEnumerable<string> candidateGroups, string tenantId)
    {
        try
        {
            // Results are collected in order: tasks for the candidate user first, then tasks for
            // the groups.
            var userTasks = new List<UserTask>();
            
            // A blank user skips the user query, which leaves only group tasks.
            if (!string.IsNullOrWhiteSpace(candidateUser))
            {
                var candidateUserTasks = await GetUserTasksByUser(candidateUser, tenantId);
                if (candidateUserTasks != null)
                {
                    userTasks.AddRange(candidateUserTasks.Select(t => new UserTask
                    {
                        Id = t.Id,
                        Name = t.Name,
                        ProcessId = t.ProcessInstanceId,
                        FormKey = t.FormKey
                    }).ToList());
                }
            }

            // With no groups the group query is skipped. A null candidateGroups throws here, and
            // the catch turns that into an empty list.
            if (!candidateGroups.Any())
            {
                return userTasks;
            }

            var groupTasks = await GetUserTasksByUserGroups(candidateGroups, tenantId);
            if (groupTasks != null)
            {
                // Tasks found by both user and group appear twice.
                userTasks.AddRange(groupTasks.Select(t => new UserTask()
                {
                    Id = t.Id,
                    Name = t.Name,
                    ProcessId = t.ProcessInstanceId,
                    FormKey = t.FormKey
                }).ToList());
            }

            return userTasks;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error while loading user tasks");
            // Any error, including one rethrown by the helper queries, ends in an empty list, so
            // errors reach callers only through the log.
            return new List<UserTask>(0);
        }
    }
    
    /// <summary>
    /// Получить кол-во активных (подвешенные не считаются активными) пользовательских задач для заданного пользователя
    /// </summary>
    /// <param name="candidateUser">Логин пользователя</param>
    /// <param name="candidateGroups">Left Join Группы на которые назначен пользователь</param>
    /// <param name="tenantId">Домен подразделения</param>
    public async Task<int> GetUserTasksCount(string candidateUser, IEnumerable<string> candidateGroups, string tenantId)
    {
        try
        {
            // The count is the length of the combined list from GetUserTasks, so a task found by
            // both user and group adds two. GetUserTasks already returns an empty list on errors,
            // which gives 0 here.
            var tasks = await GetUserTasks(candidateUser, candidateGroups, tenantId);
            
            return tasks.Count;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Unable to load user task count");
            return 0;
        }
    }

    /// <summary>
    /// Получить пользовательские задачи по кандитаты пользователям (логинам)
    /// </summary>
    /// <param name="candidateUser">Логин пользователя</param>
    /// <param name="tenantId">Домен подразделения</param>
    private async Task<List<Camunda.Api.Client.UserTask.UserTaskInfo>> GetUserTasksByUser(string candidateUser, string tenantId)
    {
        try
        {
            // Suspended = false keeps suspended tasks out; only the single tenant id is added to
            // TenantIds.
            var query = new Camunda.Api.Client.UserTask.TaskQuery()
            {
                CandidateUser = candidateUser,
                Suspended = false,
            };
            
            query.TenantIds.Add(tenantId);
            
            return await _client.UserTasks.Query(query).List();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Unable to get tasks by candidate user");
            throw;
        }
    }

    /// <summary>
    /// Получить пользовательские задачи по кандитаты группам
    /// </summary>
    /// <param name="candidateGroups">Группы на которые назначен пользователь</param>
    /// <param name="tenantId">Домен подразделения</param>
    private async Task<List<Camunda.Api.Client.UserTask.UserTaskInfo>> GetUserTasksByUserGroups(IEnumerable<string> candidateGroups, string tenantId)
    {
        try
        {
            // Uses the same filters as GetUserTasksByUser, but matches the given candidate groups
            // instead of a user.
            var query = new Camunda.Api.Client.UserTask.TaskQuery()
            {
                CandidateGroups = candidateGroups.ToList(),
                Suspended = false
            };
            
            query.TenantIds.Add(tenantId);
            
            return await _client.UserTasks.Query(query).List();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Unable to get tasks by candidate groups");
            throw;
        }
    }

    /// <summary>
    /// Получить пользовательскую задачу по идентификатору
    /// </summary>
    /// <param name="id">Идентификатор</param>
    public async Task<UserTask> GetUserTaskById(string id)
    {
        try
        {
            // Any failure, such as an unknown id, is logged and gives null.
            var task = await _client.UserTasks[id].Get();
            
            return new UserTask
            {
                Id = task.Id,
                Name = task.Name,
                ProcessId = task.ProcessInstanceId,
                FormKey = task.FormKey
            };
        }
        catch (Exception e)
        {
            _logger.LogError(e, @"Failed to find user task by id {Id}", id);
            return null;
        }
    }
}
