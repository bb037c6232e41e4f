<?php
// $argv[1]：URL编码的变量JSON，过长时是保存它的临时文件路径
$arg = $argv[1];
if (is_file($arg)) {
    $arg = file_get_contents($arg);
}
$variables = json_decode(urldecode($arg), true);

// ==== 在这里编写代码，用 $variables['变量名'] 读写变量 ====

// 输出变量的JSON，写回流程变量
echo json_encode((object)$variables);
