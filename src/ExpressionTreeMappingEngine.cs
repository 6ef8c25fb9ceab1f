/*
 * Turns textual path pairs into compiled delegates that copy values from one process into another
 * process's inputs. CompileMappings takes, per process name, a list of (target path, source path)
 * tuples. CreateMappingAction parses each pair, builds an expression that reads the source and one
 * that assigns the target, and compiles them into an Action<IProcess> stored under that name.
 * UpdateInputs later runs the stored actions for a given process, so source values are read at
 * that moment from the shared process context and the global variables, not when the mappings were
 * compiled. Pairs that fail to parse or bind are dropped when compiling, and failures while
 * running are logged and skipped.
 */
using MyProcesses;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace MyVision
{
    public class ExpressionTreeMappingEngine
    {
        /// <summary>
        /// Compiled actions keyed by target process name. CompileMappings replaces each list whole,
        /// and UpdateInputs runs it in order.
        /// </summary>
        private ConcurrentDictionary<string, List<Action<IProcess>>> _compiledMappings;
        /// <summary>
        /// Shared name-to-process map from the caller. Compiled actions embed this same instance,
        /// so processes added or replaced after compiling are seen when the actions run.
        /// </summary>
        private readonly ConcurrentDictionary<string, IProcess> _processContext;

        public ExpressionTreeMappingEngine(ConcurrentDictionary<string, IProcess> processContext)
        {
            _processContext = processContext;
            _compiledMappings = new ConcurrentDictionary<string, List<Action<IProcess>>>();
        }

        /// <summary>
        /// Each key's list is built fresh and overwrites any earlier list for that name, while
        /// names absent from dicInputsMapping keep their old actions. Item1 is the target path and
        /// Item2 the source path. Pairs whose source is null, empty or whitespace are skipped, as
        /// are pairs CreateMappingAction rejects, so a process may end up with an empty list.
        /// </summary>
        public void CompileMappings(ConcurrentDictionary<string, List<Tuple<string, string>>> dicInputsMapping)
        {
            foreach (var process in dicInputsMapping)
            {
                var processName = process.Key;
                var mappingActions = new List<Action<IProcess>>();

                foreach (var mapping in process.Value)
                {
                    if (string.IsNullOrEmpty(mapping.Item2?.Trim()))
                        continue;

                    var action = CreateMappingAction(mapping.Item1, mapping.Item2);
                    if (action != null)
                        mappingActions.Add(action);
                }

                _compiledMappings[processName] = mappingActions;
            }
        }

        /// <summary>
        /// Returns null instead of throwing on any failure, so one bad pair only drops itself. The
        /// target path needs at least three dot-separated parts, and only its second and third are
        /// used here. The source path needs at least two; with exactly three, the third names the
        /// property, otherwise the property is empty. For example, "流程1.Outputs.Score" reads Score,
        /// while "流程1.Outputs" reads key "" from Params.Outputs.
        /// </summary>
        private Action<IProcess> CreateMappingAction(string inputPath, string outputPath)
        {
            try
            {
                // 解析输入路径: 目标流程名称.输入类型.属性名称
                var inputParts = inputPath.Split('.');
                if (inputParts.Length < 3)
                    return null;

                var targetProcessName = inputParts[0];
                var inputType = inputParts[1];       // "Inputs" 或 "Outputs"
                var inputProperty = inputParts[2];   // 属性名

                // 解析输出路径: 源流程名称.输出类型.属性名称
                var outputParts = outputPath.Split('.');
                if (outputParts.Length < 2)
                    return null;

                var sourceProcessName = outputParts[0];
                var outputType = outputParts[1];     // "Inputs" 或 "Outputs"
                var outputProperty = outputParts.Length == 3 ? outputParts[2] : "";

                // 创建表达式树
                var targetParameter = Expression.Parameter(typeof(IProcess), "targetProcess");
                var sourceValueExpression = BuildSourceValueExpression(sourceProcessName, outputType, outputProperty);

                if (sourceValueExpression == null)
                    return null;

                // A global variable such as "流程1.Result" is read from IProcess.dicGlobalVars when the
                // action runs, ahead of a step of that name.
                var globalVars = Expression.Field(null, typeof(IProcess).GetField(nameof(IProcess.dicGlobalVars)));
                var globalKey = Expression.Constant(outputPath);
                // Expression.Condition evaluates only the branch it picks, so when the global key
                // exists the process lookup is never run. For example, "流程1.Result" has type part
                // "Result", which builds a null source, so without a matching global entry it
                // yields null or fails on the lookup.
                sourceValueExpression = Expression.Condition(
                    Expression.Call(globalVars, typeof(ConcurrentDictionary<string, object>).GetMethod("ContainsKey"), globalKey),
                    Expression.Property(globalVars, "Item", globalKey),
                    sourceValueExpression);

                var setValueExpression = BuildSetTargetExpression(targetParameter, inputType, inputProperty, sourceValueExpression);

                if (setValueExpression == null)
                    return null;

                // The single parameter is the process receiving the value. The source side needs
                // no parameter because it reaches its process through the embedded context
                // dictionary.
                var lambda = Expression.Lambda<Action<IProcess>>(setValueExpression, targetParameter);

                // 编译为委托
                return lambda.Compile();
            }
            catch (Exception ex)
            {
                // Typical causes are InvalidOperationException from GetMemberExpression or a
                // missing indexer, and ArgumentException from the Expression factories when types
                // do not fit.
                System.Diagnostics.Debug.WriteLine($"创建映射动作失败: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Builds an object-typed expression that, at run time, fetches the source process by name
        /// and reads the chosen member. It yields null when the stored process is null or when the
        /// type part is neither "Inputs" nor "Outputs".
        /// </summary>
        private Expression BuildSourceValueExpression(string sourceProcessName, string outputType, string outputProperty)
        {
            // 获取源流程
            var dictionaryExpr = Expression.Constant(_processContext);
            var sourceProcessExpr = Expression.Constant(sourceProcessName);
            var getSourceProcessMethod = typeof(ConcurrentDictionary<string, IProcess>).GetMethod("get_Item");
            // The ConcurrentDictionary indexer throws KeyNotFoundException at run time when the
            // name is missing, so the null test below covers only a stored null. UpdateInputs
            // catches and logs that exception.
            var getSourceProcessCall = Expression.Call(dictionaryExpr, getSourceProcessMethod, sourceProcessExpr);

            // 转换为接口类型
            var sourceProcessInterface = Expression.Convert(getSourceProcessCall, typeof(IProcess));

            // 检查源流程是否存在
            var processExists = Expression.NotEqual(
                sourceProcessInterface,
                Expression.Constant(null, typeof(IProcess))
            );

            // 根据输出类型构建不同的表达式
            Expression outputValueAccess = outputType switch
            {
                "Inputs" => BuildInputsValueExpression(sourceProcessInterface, outputProperty),
                "Outputs" => BuildOutputsValueExpression(sourceProcessInterface, outputProperty),
                _ => Expression.Constant(null, typeof(object))
            };

            // 创建条件表达式
            var conditionalExpression = Expression.Condition(
                processExists,
                Expression.Convert(outputValueAccess, typeof(object)),
                Expression.Constant(null, typeof(object))
            );

            // The member read is converted to object so both branches share a type, as
            // Expression.Condition requires, and it is evaluated only when the process is
            // non-null.
            return conditionalExpression;
        }
        /// <summary>
        /// Image maps to the source's InputImage member; any other name, including an empty one, is
        /// read from Params.Inputs by its string indexer.
        /// </summary>
        private Expression BuildInputsValueExpression(Expression processExpr, string propertyName)
        {
            // IProcess 直接字段成员
            if (propertyName == "Image")
            {
                return GetMemberExpression(processExpr, "InputImage");

            }
            else
            {
                return BuildInputsConcurrentDictionaryExpression(processExpr, propertyName);


            }
        }

        /// <summary>
        /// Image, Result and Fixture are read from members, with Fixture reached through Params.
        /// Every other name goes through the Params.Outputs string indexer.
        /// </summary>
        private Expression BuildOutputsValueExpression(Expression processExpr, string propertyName)
        {
            // IProcess 直接字段成员
            if (propertyName == "Image")
                return GetMemberExpression(processExpr, "OutputImage");
            else if (propertyName == "Result")
                return GetMemberExpression(processExpr, "Result");
            else if (propertyName == "Fixture")
            {
                var parms = GetMemberExpression(processExpr, "Params");
                return GetMemberExpression(parms, "Fixture");

            }
            else
            {
                return BuildOutputsConcurrentDictionaryExpression(processExpr, propertyName);

            }
        }

        /// <summary>
        /// Throws while compiling when Params, Inputs or a string-keyed indexer is missing, and
        /// CreateMappingAction turns that into a dropped mapping.
        /// </summary>
        private Expression BuildInputsConcurrentDictionaryExpression(Expression processExpr, string propertyName)
        {
            var parms = GetMemberExpression(processExpr, "Params");
            // 使用 Inputs 的索引器
            var getInputsExpr = GetMemberExpression(parms, "Inputs");

            // 获取索引器属性
            var indexerProperty = getInputsExpr.Type.GetProperty("Item",
                new[] { typeof(string) });

            if (indexerProperty == null)
                throw new InvalidOperationException("Inputs 类型没有字符串索引器");

            // 创建索引访问表达式: processInputsExpr["propertyName"]
            var propertyNameExpr = Expression.Constant(propertyName);
            return Expression.Property(getInputsExpr, indexerProperty, propertyNameExpr);
        }

        /// <summary>
        /// Same shape as the Inputs version, but reads through Params.Outputs.
        /// </summary>
        private Expression BuildOutputsConcurrentDictionaryExpression(Expression processExpr, string propertyName)
        {
            var parms = GetMemberExpression(processExpr, "Params");

            var getOutputsExpr = GetMemberExpression(parms, "Outputs");
            // 获取索引器属性
            var indexerProperty = getOutputsExpr.Type.GetProperty("Item",
                new[] { typeof(string) });

            if (indexerProperty == null)
                throw new InvalidOperationException("Outputs 类型没有字符串索引器");

            // 创建索引访问表达式: processOutputsExpr["propertyName"]
            var propertyNameExpr = Expression.Constant(propertyName);
            return Expression.Property(getOutputsExpr, indexerProperty, propertyNameExpr);
        }

        /// <summary>
        /// Binds a public instance field first, then a property of that name. Lookup uses the
        /// expression's static type, so members that exist only on a runtime subtype are not found.
        /// </summary>
        private Expression GetMemberExpression(Expression instance, string memberName)
        {
            var instanceType = instance.Type;

            // 先尝试获取字段
            var fieldInfo = instanceType.GetField(memberName, BindingFlags.Public | BindingFlags.Instance);
            if (fieldInfo != null)
            {
                return Expression.Field(instance, fieldInfo);
            }

            // 再尝试获取属性
            var propertyInfo = instanceType.GetProperty(memberName, BindingFlags.Public | BindingFlags.Instance);
            if (propertyInfo != null)
            {
                return Expression.Property(instance, propertyInfo);
            }

            throw new InvalidOperationException($"在类型 {instanceType.Name} 中找不到字段或属性: {memberName}");
        }

        /// <summary>
        /// Chooses the assignment by the target property name. For example, target
        /// "流程2.Inputs.Threshold" falls to the default branch and sets Params.Inputs["Threshold"]
        /// only if that key already exists.
        /// </summary>
        private Expression BuildSetTargetExpression(ParameterExpression targetParameter, string inputType,
            string inputProperty, Expression sourceValueExpression)
        {
            return inputProperty switch
            {
                "Image" => BuildSetImageExpression(targetParameter, sourceValueExpression),
                "Fixture" => BuildSetFixtureExpression(targetParameter, sourceValueExpression),
                "Result" => BuildSetResultExpression(targetParameter, inputProperty, sourceValueExpression),
                _ => BuildSetInputExpression(targetParameter, inputProperty, sourceValueExpression)
            };
        }

        private Expression BuildSetImageExpression(ParameterExpression target, Expression sourceValue)
        {
            var imageMember = GetMemberExpression(target, "InputImage");
            // Expression.Convert casts the object-typed source to the member's type. A value of an
            // incompatible type throws InvalidCastException when the action runs, and UpdateInputs
            // logs it.
            return Expression.Assign(imageMember, Expression.Convert(sourceValue, imageMember.Type));
        }

        private Expression BuildSetFixtureExpression(ParameterExpression target, Expression sourceValue)
        {
            var parms = GetMemberExpression(target, "Params");
            var fixtureMember = GetMemberExpression(parms, "Fixture");
            // Fixture must be assignable to the Params.Fixture member, or Expression.Assign throws
            // while compiling and the mapping is dropped.
            var convertedSourceValue = Expression.Convert(sourceValue, typeof(Fixture));
            return Expression.Assign(fixtureMember, convertedSourceValue);
        }

        /// <summary>
        /// Unlike other names, Result is written without a Contains check. If Inputs has no string
        /// indexer, an empty expression is returned and the compiled action does nothing.
        /// </summary>
        private Expression BuildSetResultExpression(ParameterExpression target, string propertyName, Expression sourceValue)
        {
            var parms = GetMemberExpression(target, "Params");
            var inputsMember = GetMemberExpression(parms, "Inputs");

            var indexerProperty = inputsMember.Type.GetProperty("Item", new[] { typeof(string) });
            if (indexerProperty == null) return Expression.Empty();

            var propertyNameExpr = Expression.Constant(propertyName);
            var inputAccess = Expression.Property(inputsMember, indexerProperty, propertyNameExpr);
            return Expression.Assign(inputAccess, Expression.Convert(sourceValue, inputAccess.Type));
        }

        /// <summary>
        /// Writes Params.Inputs[propertyName] only when Inputs.Contains reports the key. If the
        /// Inputs type lacks Contains(string) or a string indexer, the action compiles to a no-op.
        /// </summary>
        private Expression BuildSetInputExpression(ParameterExpression target, string propertyName, Expression sourceValue)
        {
            var parms = GetMemberExpression(target, "Params");
            var inputsMember = GetMemberExpression(parms, "Inputs");

            // 仅当 Inputs 中已存在该键时才赋值
            var containsMethod = inputsMember.Type.GetMethod("Contains",
                new[] { typeof(string) });
            if (containsMethod == null) return Expression.Empty();

            var propertyNameExpr = Expression.Constant(propertyName);
            var containsCall = Expression.Call(inputsMember, containsMethod, propertyNameExpr);

            var indexerProperty = inputsMember.Type.GetProperty("Item",
                new[] { typeof(string) });
            if (indexerProperty == null) return Expression.Empty();

            var indexerAccess = Expression.Property(inputsMember, indexerProperty, propertyNameExpr);
            var setValueExpr = Expression.Assign(indexerAccess, Expression.Convert(sourceValue, indexerAccess.Type));

            // IfThen evaluates the source read only inside the true branch. As a result, no source
            // lookup, and so no lookup failure, happens for keys absent from Inputs.
            return Expression.IfThen(containsCall, setValueExpr);
        }


        /// <summary>
        /// Runs the actions stored under process.strProcessName in list order, so when two mappings
        /// target the same input the later one wins. Each action is isolated: a failing one is
        /// logged and the rest still run. A name with no compiled entry does nothing.
        /// </summary>
        public void UpdateInputs(IProcess process)
        {
            if (_compiledMappings.TryGetValue(process.strProcessName, out var mappingActions))
            {
                foreach (var action in mappingActions)
                {
                    try
                    {
                        action(process);
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Debug.WriteLine($"执行映射动作失败: {ex.Message}");
                    }
                }
            }
        }

        /// <summary>
        /// Empties each stored list and then the map. Afterwards UpdateInputs does nothing until
        /// CompileMappings runs again.
        /// </summary>
        public void Dispose()
        {
            foreach (var mappingActions in _compiledMappings.Values)
            {
                mappingActions.Clear();
            }
            _compiledMappings.Clear();
        }

        /// <summary>
        /// Removes every entry but leaves the list objects themselves unchanged.
        /// </summary>
        public void ClearMappings()
        {
            _compiledMappings.Clear();
        }

        /// <summary>
        /// A name with no entry is ignored.
        /// </summary>
        public void RemoveProcessMappings(string processName)
        {
            _compiledMappings.TryRemove(processName, out _);
        }
    }

    // 调试辅助方法
    public static class ExpressionTreeDebugExtensions
    {
        /// <summary>
        /// Writes the public instance fields and properties of IProcess to debug output, then
        /// compiles and runs a read of the OutputImage field on testProcess.
        /// </summary>
        public static void DebugMemberAccess(this ExpressionTreeMappingEngine engine, IProcess testProcess)
        {
            var type = typeof(IProcess);

            System.Diagnostics.Debug.WriteLine("=== IProcess 成员调试信息 ===");
            System.Diagnostics.Debug.WriteLine("字段:");
            foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                System.Diagnostics.Debug.WriteLine($"  {field.Name} : {field.FieldType.Name}");
            }

            System.Diagnostics.Debug.WriteLine("属性:");
            foreach (var prop in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                System.Diagnostics.Debug.WriteLine($"  {prop.Name} : {prop.PropertyType.Name}");
            }

            // 测试 OutputImage 字段访问
            try
            {
                var param = Expression.Parameter(typeof(IProcess), "p");
                // Expression.Field throws ArgumentException if OutputImage is not a field. The
                // Func<IProcess, object> lambda also needs the field to be a reference type, and
                // either failure lands in the catch below.
                var fieldExpr = Expression.Field(param, "OutputImage");
                var lambda = Expression.Lambda<Func<IProcess, object>>(fieldExpr, param);
                var compiled = lambda.Compile();
                var result = compiled(testProcess);
                System.Diagnostics.Debug.WriteLine($"OutputImage 字段访问成功: {result ?? "null"}");
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"OutputImage 字段访问失败: {ex.Message}");
            }
        }
    }
}
