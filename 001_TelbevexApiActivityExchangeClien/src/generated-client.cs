using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Telbevex.Api.ActivityExchange.Client.Generated
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public class ConstructorInfo
    {
        [JsonProperty("name", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }

        [JsonProperty("declaringType", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public Type DeclaringType { get; set; }

        [JsonProperty("reflectedType", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public Type ReflectedType { get; set; }

        [JsonProperty("module", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public Module Module { get; set; }

        [JsonProperty("customAttributes", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<CustomAttributeData> CustomAttributes { get; set; }

        [JsonProperty("isCollectible", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsCollectible { get; set; }

        [JsonProperty("metadataToken", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int MetadataToken { get; set; }

        [JsonProperty("attributes", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public MethodAttributes Attributes { get; set; }

        [JsonProperty("methodImplementationFlags", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public MethodImplAttributes MethodImplementationFlags { get; set; }

        [JsonProperty("callingConvention", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public CallingConventions CallingConvention { get; set; }

        [JsonProperty("isAbstract", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsAbstract { get; set; }

        [JsonProperty("isConstructor", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsConstructor { get; set; }

        [JsonProperty("isFinal", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsFinal { get; set; }

        [JsonProperty("isHideBySig", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsHideBySig { get; set; }

        [JsonProperty("isSpecialName", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsSpecialName { get; set; }

        [JsonProperty("isStatic", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsStatic { get; set; }

        [JsonProperty("isVirtual", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsVirtual { get; set; }

        [JsonProperty("isAssembly", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsAssembly { get; set; }

        [JsonProperty("isFamily", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsFamily { get; set; }

        [JsonProperty("isFamilyAndAssembly", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsFamilyAndAssembly { get; set; }

        [JsonProperty("isFamilyOrAssembly", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsFamilyOrAssembly { get; set; }

        [JsonProperty("isPrivate", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsPrivate { get; set; }

        [JsonProperty("isPublic", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsPublic { get; set; }

        [JsonProperty("isConstructedGenericMethod", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsConstructedGenericMethod { get; set; }

        [JsonProperty("isGenericMethod", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsGenericMethod { get; set; }

        [JsonProperty("isGenericMethodDefinition", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsGenericMethodDefinition { get; set; }

        [JsonProperty("containsGenericParameters", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool ContainsGenericParameters { get; set; }

        [JsonProperty("methodHandle", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public RuntimeMethodHandle MethodHandle { get; set; }

        [JsonProperty("isSecurityCritical", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsSecurityCritical { get; set; }

        [JsonProperty("isSecuritySafeCritical", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsSecuritySafeCritical { get; set; }

        [JsonProperty("isSecurityTransparent", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsSecurityTransparent { get; set; }

        [JsonProperty("memberType", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public MemberTypes MemberType { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public class CustomAttributeData
    {
        [JsonProperty("attributeType", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public Type AttributeType { get; set; }

        [JsonProperty("constructor", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public ConstructorInfo Constructor { get; set; }

        [JsonProperty("constructorArguments", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<CustomAttributeTypedArgument> ConstructorArguments { get; set; }

        [JsonProperty("namedArguments", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<CustomAttributeNamedArgument> NamedArguments { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public class CustomAttributeNamedArgument
    {
        [JsonProperty("memberInfo", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public MemberInfo MemberInfo { get; set; }

        [JsonProperty("typedValue", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public CustomAttributeTypedArgument TypedValue { get; set; }

        [JsonProperty("memberName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string MemberName { get; set; }

        [JsonProperty("isField", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsField { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public class CustomAttributeTypedArgument
    {
        [JsonProperty("argumentType", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public Type ArgumentType { get; set; }

        [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public object Value { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public class EventInfo
    {
        [JsonProperty("name", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }

        [JsonProperty("declaringType", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public Type DeclaringType { get; set; }

        [JsonProperty("reflectedType", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public Type ReflectedType { get; set; }

        [JsonProperty("module", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public Module Module { get; set; }

        [JsonProperty("customAttributes", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<CustomAttributeData> CustomAttributes { get; set; }

        [JsonProperty("isCollectible", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsCollectible { get; set; }

        [JsonProperty("metadataToken", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int MetadataToken { get; set; }

        [JsonProperty("memberType", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public MemberTypes MemberType { get; set; }

        [JsonProperty("attributes", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public EventAttributes Attributes { get; set; }

        [JsonProperty("isSpecialName", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsSpecialName { get; set; }

        [JsonProperty("addMethod", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public MethodInfo AddMethod { get; set; }

        [JsonProperty("removeMethod", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public MethodInfo RemoveMethod { get; set; }

        [JsonProperty("raiseMethod", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public MethodInfo RaiseMethod { get; set; }

        [JsonProperty("isMulticast", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsMulticast { get; set; }

        [JsonProperty("eventHandlerType", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public Type EventHandlerType { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public class FieldInfo
    {
        [JsonProperty("name", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }

        [JsonProperty("declaringType", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public Type DeclaringType { get; set; }

        [JsonProperty("reflectedType", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public Type ReflectedType { get; set; }

        [JsonProperty("module", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public Module Module { get; set; }

        [JsonProperty("customAttributes", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<CustomAttributeData> CustomAttributes { get; set; }

        [JsonProperty("isCollectible", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsCollectible { get; set; }

        [JsonProperty("metadataToken", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int MetadataToken { get; set; }

        [JsonProperty("memberType", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public MemberTypes MemberType { get; set; }

        [JsonProperty("attributes", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public FieldAttributes Attributes { get; set; }

        [JsonProperty("fieldType", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public Type FieldType { get; set; }

        [JsonProperty("isInitOnly", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsInitOnly { get; set; }

        [JsonProperty("isLiteral", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsLiteral { get; set; }

        [JsonProperty("isNotSerialized", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [Obsolete]
        public bool IsNotSerialized { get; set; }

        [JsonProperty("isPinvokeImpl", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsPinvokeImpl { get; set; }

        [JsonProperty("isSpecialName", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsSpecialName { get; set; }

        [JsonProperty("isStatic", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsStatic { get; set; }

        [JsonProperty("isAssembly", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsAssembly { get; set; }

        [JsonProperty("isFamily", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsFamily { get; set; }

        [JsonProperty("isFamilyAndAssembly", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsFamilyAndAssembly { get; set; }

        [JsonProperty("isFamilyOrAssembly", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsFamilyOrAssembly { get; set; }

        [JsonProperty("isPrivate", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsPrivate { get; set; }

        [JsonProperty("isPublic", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsPublic { get; set; }

        [JsonProperty("isSecurityCritical", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsSecurityCritical { get; set; }

        [JsonProperty("isSecuritySafeCritical", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsSecuritySafeCritical { get; set; }

        [JsonProperty("isSecurityTransparent", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsSecurityTransparent { get; set; }

        [JsonProperty("fieldHandle", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public RuntimeFieldHandle FieldHandle { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public class Func_2
    {
        [JsonProperty("target", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public object Target { get; set; }

        [JsonProperty("method", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public MethodInfo Method { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public class ICustomAttributeProvider
    {
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public class IntPtr
    {
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public class MemberInfo
    {
        [JsonProperty("memberType", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public MemberTypes MemberType { get; set; }

        [JsonProperty("name", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }

        [JsonProperty("declaringType", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public Type DeclaringType { get; set; }

        [JsonProperty("reflectedType", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public Type ReflectedType { get; set; }

        [JsonProperty("module", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public Module Module { get; set; }

        [JsonProperty("customAttributes", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<CustomAttributeData> CustomAttributes { get; set; }

        [JsonProperty("isCollectible", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsCollectible { get; set; }

        [JsonProperty("metadataToken", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int MetadataToken { get; set; }
    }
}
